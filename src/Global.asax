<%@ Application Codebehind="Global.asax.cs" Inherits="NorlaDor.Global" Language="C#" %>
