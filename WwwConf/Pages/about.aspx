<%@ Page Language="C#" %>
<%@ Register TagPrefix="fe" TagName="FEHostView" Src="~/Pages/FEHostView.ascx" %>
<html>
<head><title>About MailSecurity</title></head>
<body>
<h1>About MailSecurity</h1>
<fe:FEHostView runat="server" />
</body>
</html>
