using System;

using System.Data.Common;


namespace MivoLin.MultiMedia
{
  /// <summary>
  /// Class which can be used to determine the status of an EPG update
  /// </summary>
  public class EPGUpdateStatus
  {
		/// <summary>
		/// Method which returns bool indicating whether the first EPG update is in progress
		/// </summary>
		/// <returns>true/false indicating whether the first EPG update is in progress</returns>
	  public static bool FirstUpdateInProgress()
	  {
		  bool firstInProgress = false;

		  // A first update means an update is in progress and no events are stored yet.
		  if (UpdateInProgress())
		  {
			  MivoLin.Core.DatabaseHelper dbh = MivoLin.Core.DatabaseHelper.GetInstance();
			  DbConnection dbConn = null;
			  try
			  {
				  dbConn = dbh.GetDatabaseConnection();
				  DbCommand cmd = dbConn.CreateCommand();
				  cmd.CommandText = "select count(*) from privitiaServiceEvents";

				  // An empty events table while an update runs means there was no guide before
				  // this run.
				  int eventCount = Convert.ToInt32(cmd.ExecuteScalar());
				  if (eventCount == 0)
				  {
					  firstInProgress = true;
				  }

				  cmd.Dispose();
				  dbh.FreeDatabaseConnection(dbConn);
			  }
			  catch (Exception exc)
			  {
				  MivoLin.Core.Logger.Debug("Unexpected error in FirstUpdateInProgress(): " + exc.ToString());
				  if (dbConn != null)
					  dbh.FreeDatabaseConnection(dbConn);
			  }
		  }
		  return firstInProgress;
	  }
	
    /// <summary>
    /// Method which returns bool indicating whether an EPG update is in progress
    /// </summary>
    /// <returns>true/false indicating whether an EPG update is in progress</returns>
    public static bool UpdateInProgress()
    {
      bool updateInProgress = false;
      MivoLin.Core.DatabaseHelper dbh = MivoLin.Core.DatabaseHelper.GetInstance();
      DbConnection dbConn = null;
      DbDataReader dbDR = null;
      try
      {
        dbConn = dbh.GetDatabaseConnection();
        DbCommand cmd = dbConn.CreateCommand();
        // Only the update with the latest start time counts; a null end_time means it has not
        // finished. With no rows, the result is false.
        cmd.CommandText = "select * from privitiaEpgUpdates where start_time = (select max(start_time) from privitiaEpgUpdates)";

        dbDR = cmd.ExecuteReader();
        if (dbDR.Read())
        {
          if (dbDR.IsDBNull(dbDR.GetOrdinal("end_time")))
          {						 
              updateInProgress = true;
          }
        }
        dbDR.Close();
        cmd.Dispose();
        dbh.FreeDatabaseConnection(dbConn);
      }
      catch (Exception exc)
      {
        // Database errors are logged and reported as no update in progress.
        MivoLin.Core.Logger.Debug("Unexpected error in UpdateInProgress(): " + exc.ToString());
        if (dbDR != null)
          dbDR.Close();
        if (dbConn != null)
          dbh.FreeDatabaseConnection(dbConn);
      }

      return updateInProgress;
    }
  }
}
