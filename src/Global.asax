<%@ Application Language="C#" Inherits="HelpDesck.Global" %>
