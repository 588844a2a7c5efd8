<%@ Control Language="C#" %>
<input type="checkbox" id="chkAll" />
