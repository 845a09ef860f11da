/*
 * Keeps the part cards shown on a form: Add numbers each new Peca from 1 upward and hands it to
 * the form, and Clear removes every card.
 */
using CalsaVio.app.Core;
using System.Collections.Generic;

namespace CalsaVio.app.Models.Views
{
    public class Pecas
    {
        private List<Peca> ArrPecas = new List<Peca>();

        public Pecas()
        {

        }

        public void Add(Forms form)
        {
            ArrPecas.Add(new Peca(ArrPecas.Count+1));
            form.AddFrame(ArrPecas[ArrPecas.Count-1], "peca", "frame", 390);
        }

        public void Clear(Forms form)
        {
            foreach (Peca peca in ArrPecas)
                form.RemoveFrame(peca);

            // Emptying the list restarts the numbering, so the next Add gets id 1 again.
            ArrPecas.Clear();
        }
    }
}
