namespace NorlaDor
{
    public partial class GetXmlData
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource1;
    }
}
