/*
 * Loads every mail alerter listed by the sp00_listAlerterMail procedure into an ArrayList and
 * exposes the list as an ICollection. Each row's ID becomes an AlerterMail built with the same
 * connection string; the alerters are only constructed here, and their settings are not loaded.
 * Process hands one event log entry to every alerter in list order, and each alerter applies its
 * own source and filter checks.
 */
using System;
using System.Collections; 
using System.Data; 
using System.Data.SqlClient;

namespace SELRIVAN.EventLogCop
{
	public class AlerterCollection: ICollection  
	{
		protected ArrayList _alerters; 

		public int Count  
		{ 
			get  
			{ 
				return _alerters.Count; 
			} 
		} 

		public bool IsSynchronized  
		{ 
			get  
			{ 
				return _alerters.IsSynchronized; 
			} 
		} 

		public object SyncRoot  
		{ 
			get  
			{ 
				return _alerters.SyncRoot; 
			} 
		} 


			
		public IEnumerator GetEnumerator() 
		{ 
			return _alerters.GetEnumerator(); 
		} 

		public void CopyTo(Array array, int index)  
		{ 
			_alerters.CopyTo(array, index); 
        } 

		/// <summary>
		/// Removes all alerters whose Id matches. Walking backwards keeps the indexes valid while
		/// items are removed.
		/// </summary>
		public void RemoveById(int id)
		{
			for(int i = _alerters.Count - 1; i >= 0; i--)
			{
				IAlerter alerter = (IAlerter)_alerters[i];
				if(alerter.Id == id)
				{
					_alerters.Remove(alerter);
				}
			}
		}
        
		public AlerterCollection(string sqlConnectionString)
		{
			_alerters = new ArrayList();
			SqlConnection dbcAlerters = new SqlConnection(sqlConnectionString);
			dbcAlerters.Open();
			SqlCommand cmdListAlerterMail = new SqlCommand("sp00_listAlerterMail", dbcAlerters);
			cmdListAlerterMail.CommandType = CommandType.StoredProcedure;
			SqlDataReader drAlerters = cmdListAlerterMail.ExecuteReader();

			while(drAlerters.Read())
			{
				AlerterMail alerter = 
					new AlerterMail(Convert.ToInt32(drAlerters["ID"]), sqlConnectionString);
				_alerters.Add(alerter);
			}
			drAlerters.Close();
            dbcAlerters.Close();
		}

        /// <summary>
        /// The source argument is the collector's database ID, and the same EventLogEntry object is
        /// handed to each alerter in turn.
        /// </summary>
        public void Process(int source, System.Diagnostics.EventLogEntry entry)
		{
			foreach(IAlerter alerter in _alerters)
			{
				alerter.Process(source, entry);
			}
		}
	}
}
