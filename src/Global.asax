<%@ Application Inherits="CncWebApi.WebApiApplication" Language="C#" %>
