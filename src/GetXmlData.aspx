<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GetXmlData.aspx.cs" Inherits="NorlaDor.GetXmlData" %>
<html>
<body>
    <form id="form1" runat="server">
        <asp:SqlDataSource ID="SqlDataSource1" runat="server"
            ProviderName="<%$ ConnectionStrings:eDocumentConnectionString.ProviderName %>" />
    </form>
</body>
</html>
