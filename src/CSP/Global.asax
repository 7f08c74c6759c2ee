<%@ Application Codebehind="Global.asax.cs" Inherits="CSP.MvcApplication" Language="C#" %>
