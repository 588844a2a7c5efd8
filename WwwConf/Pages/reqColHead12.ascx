<%@ Control Language="C#" %>
<input type="checkbox" id="<%= ClientID %>_chkAll" />
