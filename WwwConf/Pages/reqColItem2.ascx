<%@ Control Language="C#" %>
<input type="hidden" id="hiddenRowValue" runat="server" value="0" /><input type="hidden" value="0" /><input type="checkbox" onclick="rowSelected(this)" />
