<%@ Control Language="C#" %>
&nbsp;
