using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Phone;
using SkiaSharp;
using CalsaVio.Droid;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test: a fresh API stand-in on a free port and a fresh phone with empty storage, the app started as MainActivity does.
public abstract class PhoneTest : IDisposable
{
    readonly WebApplication api;
    WebApplication failing;
    protected readonly string Url;
    protected string Screen;

    protected PhoneTest()
    {
        // Every test gets its own storage folder, so no saved login or picture carries over. The
        // variable is process-wide, which is one reason tests must not run in parallel. Picture
        // writes under the same folder.
        Environment.SetEnvironmentVariable("CALSAVIO_PHONE_STORAGE", Path.Combine(Path.GetTempPath(), "calsavio-test-" + Guid.NewGuid().ToString("N")));
        // Port 0 lets the system pick a free port. The real address is read back from Urls and
        // kept in Url for the phone and for Outage.
        api = CalsaVioApi.Server.Start("http://127.0.0.1:0");
        Url = api.Urls.First();
        Screen = MainActivity.Start(Url);
    }

    protected string Do(string command) => Screen = Phone.Send(command);

    // The number [n] of the first touchable line of the screen that holds text.
    protected int N(string text)
    {
        foreach (string line in Screen.Split('\n'))
        {
            // Only lines that start with "[n]" are touchable. The first one containing text wins,
            // so the text must be unique enough to reach the intended control.
            var m = Regex.Match(line, @"^\s*\[(\d+)\]");
            if (m.Success && line.Contains(text)) return int.Parse(m.Groups[1].Value);
        }
        // The failure message carries the whole screen, so a changed layout can be read straight
        // from the test output.
        throw new Xunit.Sdk.XunitException("nothing touchable with \"" + text + "\" on the screen:\n" + Screen);
    }

    protected string Tap(string text) => Do("tap " + N(text));
    protected string Type(string text, string value) => Do("type " + N(text) + " " + value);

    protected void Login(string user = "tecnico", string password = "1234")
    {
        Type("Usuario", user);
        Type("Senha", password);
        Tap("Entrar");
    }

    protected void Menu(string item)
    {
        Do("menu");
        Tap(item);
    }

    // The photo picker: choose the files from the gallery and send them.
    protected void Photos(params string[] files)
    {
        Tap("[camera]");
        Tap("Selecionar Imagens");
        Do("gallery " + string.Join(" ", files));
        Tap("Enviar Imagens");
        Do("answer OK");
    }

    // A PNG on the phone's storage: the QR code of text, or a plain photo when text is null.
    protected static string Picture(string text = null)
    {
        // Bgra8888 at 200×200 gives a 4-byte-per-pixel buffer. The QR writer below uses the same
        // size, so the copy fits exactly.
        using var bmp = new SKBitmap(new SKImageInfo(200, 200, SKColorType.Bgra8888, SKAlphaType.Premul));
        if (text == null) bmp.Erase(SKColors.Orange);
        else
        {
            var px = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200, Margin = 2 } }.Write(text);
            System.Runtime.InteropServices.Marshal.Copy(px.Pixels, 0, bmp.GetPixels(), px.Pixels.Length);
        }
        string dir = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("CALSAVIO_PHONE_STORAGE"), "pictures")).FullName;
        string file = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".png");
        using (var f = File.Create(file)) bmp.Encode(f, SKEncodedImageFormat.Png, 100);
        return file;
    }

    // The API goes away: with no status its address refuses every request (the network is down); with one, it answers every request with it.
    protected void Outage(int status = 0)
    {
        // The API is stopped first to free the port. Stopping a previous failing server lets
        // Outage be called more than once.
        api.StopAsync().Wait();
        failing?.StopAsync().Wait();
        // With status 0 nothing listens on Url, so the app's requests are refused rather than
        // answered.
        if (status == 0) return;
        var b = WebApplication.CreateBuilder();
        b.Logging.ClearProviders();
        // The error server takes the same address, so the running app reaches it without being
        // told anything.
        b.WebHost.UseUrls(Url);
        failing = b.Build();
        failing.Run(ctx => { ctx.Response.StatusCode = status; return System.Threading.Tasks.Task.CompletedTask; });
        failing.Start();
    }

    /// <summary>
    /// The failing server exists only after Outage was given a status.
    /// </summary>
    public void Dispose() { api.StopAsync().Wait(); failing?.StopAsync().Wait(); }
}
