/*
 * Two sqlite-net table mappings: DbNotifications gets an auto-incremented key that SQLite assigns
 * on insert, while DbToken needs its Id supplied by the caller.
 */
using SQLite;

namespace CalsaVio.app.Repositories
{
    [Table("DbNotifications")]
    public class DbNotificationItem
    {
        [PrimaryKey, AutoIncrement, MaxLength(11)]
        public int Id { get; set; }

        [MaxLength(255)]
        public string Title { get; set; }

        [MaxLength(30)]
        public string Body { get; set; }

        public int Data { get; set; }
    }

    [Table("DbToken")]
    public class DbTokenItem
    {

        [PrimaryKey, MaxLength(11)]
        public int Id { get; set; }

        [MaxLength(255)]
        public string Token { get; set; }
    }
}
