/*
 * Builds one Collector for each row returned by sp00_listSource, all sharing the same
 * AlerterCollection and connection string, and exposes them as an ICollection. Collectors are only
 * constructed here, and each still needs InitializeCollector before it collects.
 */
using System;
using System.Collections; 
using System.Data; 
using System.Data.SqlClient; 

namespace SELRIVAN.EventLogCop
{
    public class CollectorCollection: ICollection
	{
		protected ArrayList _collectors; 

		public int Count 
		{ 
			get 
			{ 
				return _collectors.Count; 
			} 
		} 

		public bool IsSynchronized 
		{ 
			get 
			{ 
				return _collectors.IsSynchronized; 
			} 
		} 

		public object SyncRoot 
		{ 
			get 
			{ 
				return _collectors.SyncRoot; 
			} 
		} 


		public IEnumerator GetEnumerator() 
		{ 
			return _collectors.GetEnumerator(); 
		} 

		public void CopyTo(Array array, int index) 
		{ 
			_collectors.CopyTo(array, index); 
		} 
		
		public CollectorCollection(string sqlConnectionString, AlerterCollection alerters)
		{
			_collectors = new ArrayList();
			
			// A null alerter collection is rejected before the database is touched, because every
			// collector passes its entries to it.
			if(alerters == null)
			{
				throw new Exception("Critical application error. AlerterCollection is null");
			}

			SqlConnection dbc = new SqlConnection(sqlConnectionString);
			dbc.Open();
			SqlCommand cmdListSource = new SqlCommand("sp00_listSource", dbc);
			cmdListSource.CommandType = CommandType.StoredProcedure;
			SqlDataReader dr = cmdListSource.ExecuteReader();

			while(dr.Read())
			{
				Collector collector = 
					new Collector(Convert.ToInt32(dr["ID"]), sqlConnectionString, alerters);
				_collectors.Add(collector);
			}
			dr.Close();
			dbc.Close();
		}
	}
}
