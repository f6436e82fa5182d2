using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace SELRIVAN.EventLogCop.alerters
{
	/// <summary>
	/// Summary description for alerter_list.
	/// </summary>
	public class alerter_list : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataGrid _alerterlist;

		/// <summary>
		/// The grid binds straight to the open reader. The reader and the connection are closed
		/// only after DataBind has consumed it.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			SqlConnection cn = new SqlConnection(ConfigurationSettings.AppSettings["connectionString"]);
			cn.Open();
			SqlCommand cmd = new SqlCommand("sp10_listAlerter",cn);
			cmd.CommandType = CommandType.StoredProcedure;
			SqlDataReader dr = cmd.ExecuteReader();
			_alerterlist.DataSource = dr;
			_alerterlist.DataBind();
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

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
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
			this.ID = "alerte_list";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
