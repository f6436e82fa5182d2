/*
 * Edits one mail alerter stored in SQL Server through stored procedures. On first load DoInit
 * reads four result sets from one call. It fills the collector, group and event type lists from
 * the first three and, when an id is given, fills the form from the fourth. AlerterSave writes
 * every field back and takes the record key and name the procedure returns, so a new alerter can
 * be edited in place. AlerterDelete removes the alerter and goes back to the list. _id holds the
 * key between postbacks, and _runJavaScript carries a one-time showMsg call for the page.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.UI.WebControls;

namespace SELRIVAN.EventLogCop.alerters
{
	/// <summary>
	/// Summary description for alerter_detail.
	/// </summary>
	public class alerter_detail : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.CheckBox _enabled;
		protected System.Web.UI.WebControls.TextBox _subject;
		protected System.Web.UI.WebControls.Button _btnSave;
		protected System.Web.UI.WebControls.Button _btnDel;
		/// <summary>
		/// Key of the alerter being edited, empty for a new one; AlerterSave and AlerterDelete
		/// parse it back as the record key.
		/// </summary>
		protected System.Web.UI.WebControls.Literal _id;
		/// <summary>
		/// Holds a showMsg call for the page; Page_Load empties it on every request, so a message
		/// set by DoInit or AlerterSave appears only on that response.
		/// </summary>
		protected System.Web.UI.WebControls.Literal _runJavaScript;
		protected System.Web.UI.WebControls.DropDownList _maxCount;
		protected System.Web.UI.WebControls.DropDownList _collector;
		protected System.Web.UI.WebControls.DropDownList _collectorGroup;
		protected System.Web.UI.WebControls.DropDownList _eventType;
		protected System.Web.UI.WebControls.TextBox _source;
		protected System.Web.UI.WebControls.TextBox _eventId;
		protected System.Web.UI.WebControls.TextBox _message;
		protected System.Web.UI.WebControls.TextBox _name;
		protected System.Web.UI.WebControls.TextBox _mailTo;
		protected System.Web.UI.WebControls.TextBox _user;
		protected System.Web.UI.WebControls.Literal _jsSource;
		protected System.Web.UI.WebControls.RequiredFieldValidator _mailToValidator;
		protected System.Web.UI.WebControls.RequiredFieldValidator _nameValidator;
		protected System.Web.UI.WebControls.RangeValidator _eventIdValidator;
		protected System.Web.UI.WebControls.Literal _jsSourceGroup;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The rendered client IDs of both collector lists are written out so page script can
			// reach those controls.
			_jsSource.Text = _collector.ClientID;
			_jsSourceGroup.Text = _collectorGroup.ClientID;
			_runJavaScript.Text = "";
			if (!IsPostBack) 
			{
				// A missing id becomes an empty string, which DoInit treats as a new alerter.
				DoInit(((Request.QueryString["id"]==null)?"":Request.QueryString["id"]));
			}
		}

		protected void DoInit(string id)
		{
			SqlConnection cn = new SqlConnection(ConfigurationSettings.AppSettings["connectionString"]);
			cn.Open();
			SqlCommand cmd = new SqlCommand("sp10_getAlerter",cn);
			cmd.CommandType = CommandType.StoredProcedure;
			// An empty id is sent as 0. The lists below are still filled from the result sets, but
			// the record itself is read only when id is non-empty.
			cmd.Parameters.Add("@ID",((id=="")?0:int.Parse(id)));
			SqlDataReader dr = cmd.ExecuteReader();
			_collector.DataSource = dr;
			_collector.DataValueField = "ID"; 
			_collector.DataTextField = "LogName"; 
			_collector.DataBind();
			// Value 0 is the "nothing chosen" entry, placed ahead of the bound collectors.
			_collector.Items.Insert(0,new ListItem("(Select Collector)","0"));
			dr.NextResult();
			_collectorGroup.DataSource = dr;
			_collectorGroup.DataValueField = "ID"; 
			_collectorGroup.DataTextField = "SourceGroup"; 
			_collectorGroup.DataBind();
			// Both entries are inserted at index 0, so "(Select Group)" (value 0) ends up first
			// and "(All Computers)" (value 1) second, ahead of the bound groups.
			_collectorGroup.Items.Insert(0,new ListItem("(All Computers)","1"));
			_collectorGroup.Items.Insert(0,new ListItem("(Select Group)","0"));
			dr.NextResult();
			_eventType.DataSource = dr;
			_eventType.DataValueField = "ID"; 
			_eventType.DataTextField = "EventLogEntryType"; 
			_eventType.DataBind();
			_eventType.Items.Insert(0,new ListItem("(All)","0"));
			// Items 1 to 254 are built from text only, so each Value equals its text and the
			// MaxCount match below compares, for example, "5" with "5".
			for(int i=1;i<255;i++)
				_maxCount.Items.Add(new ListItem(i.ToString()));
			dr.NextResult();
			// The fourth result set is read only for an existing id. If it has no row, the
			// not-found message is queued instead of filling the form.
			if (id!="") 
			{
				if (dr.Read()) 
				{
					_id.Text = dr["ID"].ToString();
					_name.Text = dr["Name"].ToString();
					_enabled.Checked = (bool)dr["Enabled"];
					foreach(ListItem li in _maxCount.Items) 
					{
						// Each list is selected by comparing item values with the stored keys as
						// strings; a stored value with no matching item leaves the list's default
						// selection.
						if (li.Value == dr["MaxCount"].ToString()) 
							li.Selected = true; 
					}
					_mailTo.Text = dr["MailTo"].ToString();
					_subject.Text = dr["Subject"].ToString();
					foreach(ListItem li in _collector.Items) 
					{
						if (li.Value == dr["rSource"].ToString()) 
							li.Selected = true; 
					}
					foreach(ListItem li in _collectorGroup.Items) 
					{
						if (li.Value == dr["rSourceGroup"].ToString()) 
							li.Selected = true; 
					}
					foreach(ListItem li in _eventType.Items) 
					{
						if (li.Value == dr["rEventLogEntryType"].ToString()) 
							li.Selected = true; 
					}
					_source.Text = dr["Source"].ToString();
					_eventId.Text = dr["EventID"].ToString();
					_message.Text = dr["Message"].ToString();
					_user.Text = dr["UserName"].ToString();
					// Delete becomes available only once a stored record has been loaded.
					_btnDel.Enabled = true;
				} else
					_runJavaScript.Text = "showMsg('/alerters/alerter_detail01.shtm','',true)";
			}
			dr.Close();
			cn.Close();
		}

		protected void AlerterSave(object sender, System.EventArgs e)
		{
			if (IsValid) 
			{
				SqlConnection cn = new SqlConnection(ConfigurationSettings.AppSettings["connectionString"]);
				cn.Open();
				SqlCommand cmd = new SqlCommand("sp10_setAlerterMail",cn);
				cmd.CommandType = CommandType.StoredProcedure;
				SqlParameter pr;
				pr = cmd.Parameters.Add("@ID",SqlDbType.Int);
				pr.Direction = ParameterDirection.InputOutput;
				// @ID goes in as 0 for a new alerter and is read back after the call, as is @Name.
				pr.Value = ((_id.Text=="")?0:int.Parse(_id.Text));
				pr = cmd.Parameters.Add("@Name",SqlDbType.NVarChar,255);
				pr.Direction = ParameterDirection.InputOutput;
				pr.Value = _name.Text;
				cmd.Parameters.Add("@Enabled",SqlDbType.Bit).Value = _enabled.Checked;
				cmd.Parameters.Add("@rSource",SqlDbType.Int).Value = int.Parse(_collector.SelectedItem.Value);
				cmd.Parameters.Add("@rSourceGroup",SqlDbType.Int).Value = int.Parse(_collectorGroup.SelectedItem.Value);
				cmd.Parameters.Add("@rEventLogEntryType",SqlDbType.TinyInt).Value = int.Parse(_eventType.SelectedItem.Value);
				cmd.Parameters.Add("@Message",SqlDbType.NVarChar,50).Value = _message.Text;
				cmd.Parameters.Add("@Source",SqlDbType.NVarChar,255).Value = _source.Text;
				// An empty event ID is stored as -1.
				cmd.Parameters.Add("@EventID",SqlDbType.Int).Value = ((_eventId.Text=="")?-1:int.Parse(_eventId.Text));
				cmd.Parameters.Add("@UserName",SqlDbType.NVarChar,255).Value = _user.Text;
				cmd.Parameters.Add("@MailTo",SqlDbType.NVarChar,255).Value = _mailTo.Text;
				cmd.Parameters.Add("@Subject",SqlDbType.NVarChar,255).Value = _subject.Text;
				cmd.Parameters.Add("@MaxCount",SqlDbType.SmallInt).Value = int.Parse(_maxCount.SelectedItem.Value);
				cmd.ExecuteNonQuery();
				cn.Close();
				// The output values are read after ExecuteNonQuery returns. Writing the key back
				// into _id makes the next save update this record instead of creating another.
				_id.Text = cmd.Parameters["@ID"].Value.ToString();
				_name.Text = cmd.Parameters["@Name"].Value.ToString();
				_btnDel.Enabled = true;
				_runJavaScript.Text = "showMsg('save01.shtm','',false)";
			}
		}
		
		protected void AlerterDelete(object sender, System.EventArgs e)
		{
			SqlConnection cn = new SqlConnection(ConfigurationSettings.AppSettings["connectionString"]);
			cn.Open();
			SqlCommand cmd = new SqlCommand("sp10_delAlerter",cn);
			cmd.CommandType = CommandType.StoredProcedure;
			// _id.Text must hold a number here; Delete is enabled only after a record is loaded or
			// saved.
			cmd.Parameters.Add("@ID",SqlDbType.Int).Value = int.Parse(_id.Text);
			cmd.ExecuteNonQuery();
			cn.Close();
			// Passing true ends the response after redirecting to the list.
			Response.Redirect("alerter_list.aspx",true);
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
