/*
 * Edits one event log collector: a computer, one of its event logs, a polling interval and
 * optional mail settings. With no id, the form starts with only the computer search active;
 * MachineSearch reads that computer's event logs and unlocks the remaining fields. With an id,
 * DoInit loads the record through output parameters and lists the logs again, keeping the stored
 * log if the computer can't be reached. CollectorSave stores the fields, building the interval in
 * minutes from the hour and minute lists, and CollectorDelete removes the record and returns to
 * the list.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.UI.WebControls;

namespace SELRIVAN.EventLogCop.collectors
{
	/// <summary>
	/// Summary description for collector_detail.
	/// </summary>
	public class collector_detail : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox _computer1;
		protected System.Web.UI.WebControls.Button _btnSearch;
		protected System.Web.UI.WebControls.Literal _computer2;
		protected System.Web.UI.WebControls.DropDownList _log;
		protected System.Web.UI.WebControls.CheckBox _enabled;
		protected System.Web.UI.WebControls.DropDownList _hours;
		protected System.Web.UI.WebControls.DropDownList _minutes;
		protected System.Web.UI.WebControls.TextBox _description;
		protected System.Web.UI.WebControls.CheckBox _access;
		protected System.Web.UI.WebControls.TextBox _mailto;
		protected System.Web.UI.WebControls.TextBox _subject;
		protected System.Web.UI.WebControls.Button _btnSave;
		protected System.Web.UI.WebControls.Button _btnDel;
		/// <summary>
		/// Key of the loaded or saved collector; it stays empty until then, and CollectorSave sends
		/// that as 0.
		/// </summary>
		protected System.Web.UI.WebControls.Literal _id;
		protected System.Web.UI.WebControls.Literal _runJavaScript;
		protected System.Web.UI.WebControls.Literal _jsHour;
		protected System.Web.UI.WebControls.Literal _jsMin;
		/// <summary>
		/// Written as "true" or "false" for page script. It becomes true after DoInit looks up an
		/// id or after a computer search succeeds.
		/// </summary>
		protected System.Web.UI.WebControls.Literal _jsFrmReady;

		private void Page_Load(object sender, System.EventArgs e)
		{
			_runJavaScript.Text = "";
			_jsHour.Text = _hours.ClientID;
			_jsMin.Text = _minutes.ClientID;
			if (!IsPostBack) 
			{
				// A missing id becomes "0", which DoInit treats the same as an empty one, as a new
				// collector.
				DoInit(((Request.QueryString["id"]==null)?"0":Request.QueryString["id"]));
			}
		}

		protected void DoInit(string id)
		{
			if (id=="0" || id == "") 
			{
				_jsFrmReady.Text = "false";
				InitTime();
			} else 
			{
				SqlConnection cn = new SqlConnection(ConfigurationSettings.AppSettings["connectionString"]);
				cn.Open();
				SqlCommand cmd = new SqlCommand("sp20_getCollector",cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@ID",int.Parse(id));
				// All record fields come back as output parameters, and @Records reports how many
				// rows matched. Any count other than exactly one shows the not-found message.
				cmd.Parameters.Add("@NetworkName",SqlDbType.VarChar,255).Direction = ParameterDirection.Output;	
				cmd.Parameters.Add("@Log",SqlDbType.VarChar,255).Direction = ParameterDirection.Output;	
				cmd.Parameters.Add("@Interval",SqlDbType.Int).Direction = ParameterDirection.Output;	
				cmd.Parameters.Add("@Description",SqlDbType.VarChar,500).Direction = ParameterDirection.Output;	
				cmd.Parameters.Add("@UserName",SqlDbType.VarChar,255).Direction = ParameterDirection.Output;	
				cmd.Parameters.Add("@Password",SqlDbType.VarChar,255).Direction = ParameterDirection.Output;	
				cmd.Parameters.Add("@MailTo",SqlDbType.VarChar,255).Direction = ParameterDirection.Output;	
				cmd.Parameters.Add("@Subject",SqlDbType.VarChar,255).Direction = ParameterDirection.Output;	
				cmd.Parameters.Add("@Enabled",SqlDbType.Bit).Direction = ParameterDirection.Output;	
				cmd.Parameters.Add("@Records",SqlDbType.Int).Direction = ParameterDirection.Output;	
				cmd.ExecuteNonQuery();
				cn.Close();
				if ((int)cmd.Parameters["@Records"].Value!=1) 
				{
					_runJavaScript.Text = "showMsg('/collectors/collector_detail01.shtm','',true)";
				} else {
					_computer1.Visible = false;
					_btnSearch.Visible = false;
					_id.Text = id;
					_computer2.Text = cmd.Parameters["@NetworkName"].Value.ToString();
					// Listing the logs queries the remote computer. If that throws, the stored log
					// name is offered as the only choice, so the record can still be edited.
					try 
					{		
						EventLog[] logs = System.Diagnostics.EventLog.GetEventLogs(cmd.Parameters["@NetworkName"].Value.ToString());
						for(int x=0;x<logs.Length;x++) 
						{
							_log.Items.Add(new ListItem(logs[x].Log));
						}
					} catch {
						_log.Items.Add(new ListItem(cmd.Parameters["@Log"].Value.ToString()));
					} 
					foreach(ListItem li in _log.Items) 
					{
						if (li.Value == cmd.Parameters["@Log"].Value.ToString()) 
							li.Selected = true; 
					}
					_log.Enabled = true;
					_enabled.Checked = (bool)cmd.Parameters["@Enabled"].Value;
					_enabled.Enabled = true;
					// InitTime must run before the matches below, because it fills the lists they
					// search.
					InitTime();
					// The interval is stored in minutes. For example, 135 splits into hours 2 and
					// minutes 15, which select "02" and "15". A remainder other than 0, 15, 30 or
					// 45 selects no minute item.
					int hours = (int)cmd.Parameters["@Interval"].Value / 60;
					int minutes = (int)cmd.Parameters["@Interval"].Value % 60;
					foreach(ListItem li in _hours.Items) 
					{
						if (int.Parse(li.Value) == hours) li.Selected = true; 
					}
					foreach(ListItem li in _minutes.Items) 
					{
						if (int.Parse(li.Value) == minutes) li.Selected = true; 
					}
					_hours.Enabled = true;
					_minutes.Enabled = true;
					_description.Text = cmd.Parameters["@Description"].Value.ToString();
					_description.Enabled = true;
					_access.Enabled = true;
					// A non-empty stored MailTo turns the mail checkbox back on. This matches
					// CollectorSave, which stores empty mail fields when the box is off.
					if (cmd.Parameters["@MailTo"].Value.ToString().Length>0) 
					{
						_access.Checked = true;
						_mailto.Text = cmd.Parameters["@MailTo"].Value.ToString();
						_mailto.Enabled = true;
						_subject.Text = cmd.Parameters["@Subject"].Value.ToString();
						_subject.Enabled = true;
					}
					_btnSave.Enabled = true;
					_btnDel.Enabled = true;
				}
				// Set even when the record was not found.
				_jsFrmReady.Text = "true";
			}
		}
		
		protected void InitTime() 
		{	
			_hours.Items.Clear();
			// Hours run from 00 to 48 and minutes are 00, 15, 30 and 45. Prefixing "0" and keeping
			// the last two characters pads one-digit numbers: 5 gives "05", while 48 gives "048"
			// and so "48".
			for(int x=0;x<=48;x++) 
			{
				string twoDigits = "0"+x.ToString(); 
				twoDigits = twoDigits.Substring(twoDigits.Length -2);
				_hours.Items.Add(new ListItem(twoDigits));
			}
			_minutes.Items.Clear();
			for(int x=0;x<=45;x+=15) 
			{
				string twoDigits = "0"+x.ToString(); 
				twoDigits = twoDigits.Substring(twoDigits.Length -2);
				_minutes.Items.Add(new ListItem(twoDigits));
			}
		}

		protected void MachineSearch(object sender, System.EventArgs e)
		{
			try 
			{
				// The logs are listed first. Any failure, such as an unreachable computer name,
				// skips all the unlocking below and shows the search error message instead.
				EventLog[] logs = System.Diagnostics.EventLog.GetEventLogs(_computer1.Text);
				for(int x=0;x<logs.Length;x++) 
				{
					_log.Items.Add(new ListItem(logs[x].Log));
				}
				_computer2.Text = _computer1.Text;
				_computer1.Visible = false;
				_btnSearch.Visible = false;
				_log.Enabled = true;
				_enabled.Checked = true;
				_enabled.Enabled = true;
				_description.Enabled = true;
				_hours.Enabled = true;
				_minutes.Enabled = true;
				// A new collector defaults to a 15 minute interval. This relies on the minute
				// items that InitTime built on the first load still being in the list on this
				// postback.
				_minutes.Items.FindByValue("15").Selected = true;
				_access.Enabled = true;
				_btnSave.Enabled = true;
				_jsFrmReady.Text = "true";
			} catch 
			{
				_runJavaScript.Text = "showMsg('collector_detail02.shtm','',true)";
			} 
		}

		/// <summary>
		/// Unchecking the mail option clears the address and subject as well as disabling them.
		/// </summary>
		protected void MailEnableDisable(object sender, System.EventArgs e)
		{
			if (_access.Checked) {
				_mailto.Enabled = true;
				_subject.Enabled = true;
			} else 
			{
				_mailto.Enabled = false;
				_subject.Enabled = false;
				_mailto.Text = "";
				_subject.Text = "";
			}
		}
		
		protected void CollectorSave(object sender, System.EventArgs e)
		{
			SqlConnection cn = new SqlConnection(ConfigurationSettings.AppSettings["connectionString"]);
			cn.Open();
			SqlCommand cmd = new SqlCommand("sp20_setCollector",cn);
			cmd.CommandType = CommandType.StoredProcedure;
			SqlParameter pr;
			pr = cmd.Parameters.Add("@ID",SqlDbType.Int);
			pr.Direction = ParameterDirection.InputOutput;
			pr.Value = ((_id.Text=="")?0:int.Parse(_id.Text));
			pr = cmd.Parameters.Add("@NetworkName",SqlDbType.VarChar,255);
			pr.Value = _computer2.Text;
			pr = cmd.Parameters.Add("@Log",SqlDbType.NVarChar,255);
			pr.Value = _log.SelectedItem.Value;
			pr = cmd.Parameters.Add("@Interval",SqlDbType.Int);
			// For example, hours "02" and minutes "15" give 2*60+15 = 135 minutes.
			pr.Value = int.Parse(_hours.SelectedItem.Value) * 60 + 
				int.Parse(_minutes.SelectedItem.Value);
			pr = cmd.Parameters.Add("@Description",SqlDbType.NVarChar,500);
			pr.Value = _description.Text;
			pr = cmd.Parameters.Add("@UserName",SqlDbType.NVarChar,255);
			// User name and password are sent as empty strings.
			pr.Value = "";
			pr = cmd.Parameters.Add("@Password",SqlDbType.NVarChar,255);
			pr.Value = "";
			pr = cmd.Parameters.Add("@MailTo",SqlDbType.NVarChar,255);
			pr.Value = (_access.Checked)?_mailto.Text:"";
			pr = cmd.Parameters.Add("@Subject",SqlDbType.NVarChar,255);
			pr.Value = (_access.Checked)?_subject.Text:"";
			pr = cmd.Parameters.Add("@Enabled",SqlDbType.Bit);
			pr.Value = _enabled.Checked;

			cmd.ExecuteNonQuery();
			cn.Close();
			// The procedure fills @ID, so a new collector gets its key here and later saves update
			// that record.
			_id.Text = cmd.Parameters["@ID"].Value.ToString();
			_btnDel.Enabled = true;
			_runJavaScript.Text = "showMsg('save01.shtm','',false)";
		}
		
		protected void CollectorDelete(object sender, System.EventArgs e)
		{
			SqlConnection cn = new SqlConnection(ConfigurationSettings.AppSettings["connectionString"]);
			cn.Open();
			SqlCommand cmd = new SqlCommand("sp20_delCollector",cn);
			cmd.CommandType = CommandType.StoredProcedure;
			// _id.Text must hold the collector's key; Delete is enabled only after a record is
			// loaded or saved.
			cmd.Parameters.Add("@ID",SqlDbType.Int).Value = int.Parse(_id.Text);
			cmd.ExecuteNonQuery();
			cn.Close();
			// Passing true ends the response after redirecting to the list.
			Response.Redirect("collector_list.aspx",true);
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
