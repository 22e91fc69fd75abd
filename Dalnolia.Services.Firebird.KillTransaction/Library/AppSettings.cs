namespace Dalnolia.Services.Firebird.KillTransaction.Library
{
    public class AppSettings
    {
        public string ConnectionStringFirebird { get; set; }
        /// <summary>
        /// Minutes a transaction may stay active before it is treated as stuck.
        /// </summary>
        public int TimeOutTransaction { get; set; }
        /// <summary>
        /// Comma-separated fragments matched case-insensitively against the client process path;
        /// blanks around each entry are trimmed and empty entries dropped when polling starts.
        /// </summary>
        public string Apps { get; set; }
    }
}
