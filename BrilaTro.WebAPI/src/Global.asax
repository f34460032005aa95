<%@ Application Codebehind="Global.asax.cs" Inherits="BrilaTro.WebAPI.WebApiApplication" Language="C#" %>
