<%@ Control Language="C#" %>
<input type="hidden" id="hiddenRowValue" runat="server" value="0" /><input type="hidden" value="0" /><input type="checkbox" id="<%= ClientID %>_rowCheck" onclick="rowSelected(this)" />
