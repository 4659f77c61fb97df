<%@ Page Language="C#" CodeBehind="Default.aspx.cs" Inherits="SilverlightPDF.Web._Default" %>
<html>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
