using System;

using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace SELRIVAN.EventLogCop.collectors
{
	/// <summary>
	/// Summary description for collector_list.
	/// </summary>
	public class collector_list : System.Web.UI.Page
	{
		#region Web form fields
		protected System.Web.UI.WebControls.DataGrid _collectorlist;
		#endregion

		/// <summary>
		/// The grid binds straight to the open reader, which is closed only after DataBind.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			SqlConnection cn = new SqlConnection(ConfigurationSettings.AppSettings["connectionString"]);
			cn.Open();
			SqlCommand cmd = new SqlCommand("sp20_listCollector",cn);
			cmd.CommandType = CommandType.StoredProcedure;
			SqlDataReader dr = cmd.ExecuteReader();
			_collectorlist.DataSource = dr;
			_collectorlist.DataBind();
			dr.Close();
			cn.Close();
		}

		/// <summary>
		/// Returns the tick or cross icon markup for the enabled column.
		/// </summary>
		protected string GetEnabled(bool enabled) {
			if (enabled) 
				return "<img src=\"/img/ico_true.gif\" width=\"22\" height=\"16\">";
			else
				return "<img src=\"/img/ico_false.gif\" width=\"22\" height=\"16\">";
		}

		/// <summary>
		/// When the collector is not accessible, lastError is HTML-encoded into the icon's title attribute
		/// so it shows as hover text.
		/// </summary>
		protected string GetAccessible(bool accessible, string lastError) {
			if (accessible) 
				return "<img src=\"/img/ico_true.gif\" width=\"22\" height=\"16\">";
			else
				return "<img src=\"/img/ico_false.gif\" width=\"22\" height=\"16\" title=\"" + Server.HtmlEncode(lastError) + "\">";
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
