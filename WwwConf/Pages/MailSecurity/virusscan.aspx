<%@ Page Language="C#" %>
<%@ Register TagPrefix="fe" TagName="FEHostView" Src="~/Pages/FEHostView.ascx" %>
<html>
<head><title>Virus scanning</title></head>
<body>
<h1>Virus scanning <%= Server.HtmlEncode(Request.QueryString["engine"]) %></h1>
<fe:FEHostView runat="server" />
</body>
</html>
