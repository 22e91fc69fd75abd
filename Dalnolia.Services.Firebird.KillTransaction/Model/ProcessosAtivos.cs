/*
 * One row of the monitoring query; property names match the SQL column aliases.
 */
using System;

namespace Dalnolia.Services.Firebird.KillTransaction.Model
{
    public class ProcessosAtivos
    {
        public Int32 idtran { get; set; }
        public DateTime dttran { get; set; }
        public string nmproc { get; set; }

        public Int32 idatta { get; set; }


    }
}
