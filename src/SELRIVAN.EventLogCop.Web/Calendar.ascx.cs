/*
 * Renders a date picker. On load it writes markup into the vdate literal: a span that shows
 * SelectedDate and opens a popup calendar page, plus a hidden field holding the date's ticks, with
 * element ids prefixed by the control's ID.
 */
namespace SELRIVAN.EventLogCop
{
    using System;

    public abstract class Calendar : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Literal vdate;
        protected System.DateTime _selectedDate;

        #region Members
        public DateTime SelectedDate { get {return _selectedDate;} set { _selectedDate = value;} } 
        #endregion

		private void Page_Load(object sender, EventArgs e)
		{            
            // The popup reads the hidden field's value when clicked, so it receives whatever ticks
            // the field holds then, not necessarily the rendered date.
            vdate.Text = @"<span id=""" + ID + @"_container"" style=""cursor:hand"" onClick=""window.open('/lib/calendar.aspx?sdate=' + "+ID+@"_ticks.value +'&control="+ ID +@"&style=style.css','calendar','width=200px,height=210px,left=' + event.screenX + 'px,top=' + event.screenY + 'px')"">" + _selectedDate.ToShortDateString() + @"&nbsp;<img src=""/img/ico_calendar_c.gif"" width=""15"" height=""15""></span><input type=""hidden"" id=""" + ID + @"_ticks"" name=""" + ID + @"_ticks"" value=""" + _selectedDate.Ticks + @""">";
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Hooks Page_Load to Load here, so the markup is rebuilt from _selectedDate on every
        /// request.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }
        
        private void InitializeComponent()
        {    
            Load += new EventHandler(Page_Load);
        }
        #endregion
    }
}
