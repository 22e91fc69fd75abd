/*
 * Wraps the Firebird repository with two statements on the monitoring tables. One lists aged
 * active transactions with their client process, and the other deletes an attachment by its id.
 */
using Dalnolia.Services.Firebird.KillTransaction.Model;
using System.Collections.Generic;

namespace Dalnolia.Services.Firebird.KillTransaction.Library
{
    public class DatabaseAccess
    {
        #region atributos

        private RepositoryFirebird repoFirebird;
        #endregion

        #region construtores
        public DatabaseAccess(string stringFirebird)
        {
            repoFirebird = new RepositoryFirebird(stringFirebird);
        }  
        #endregion


        #region metodos
        public List<ProcessosAtivos> CarregarProcessamento(int tempo)
        {
            // The column aliases must match the ProcessosAtivos property names for mapping. With
            // tempo 5 the filter reads dateadd(-5 MINUTE to current_timestamp), keeping state-1
            // transactions that started at least five minutes ago.
            var lista = repoFirebird.CarregarTodos<ProcessosAtivos>(@"SELECT mt.mon$transaction_id idtran, mt.mon$timestamp dttran, ma.mon$remote_process nmproc, mt.mon$attachment_id idatta
                                                                      FROM MON$ATTACHMENTS ma
                                                                      JOIN MON$TRANSACTIONS mt ON ma.MON$ATTACHMENT_ID = mt.MON$ATTACHMENT_ID
                                                                      WHERE mt.mon$state = 1
                                                                      AND mt.mon$timestamp <= dateadd(-" + tempo.ToString() + " MINUTE to current_timestamp)");

            // A failed query yields null from CarregarTodos, so an empty list is returned instead
            // and the caller can loop without a null check.
            return lista ?? new List<ProcessosAtivos>();
        }

        public void CancelarTransacao(ProcessosAtivos item)
        {

            repoFirebird.ExecuteQuery($"delete from mon$attachments maa where maa.mon$attachment_id = {item.idatta}");

        } 
        #endregion
    }
}
