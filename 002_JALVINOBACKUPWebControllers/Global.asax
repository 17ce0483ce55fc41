<%@ Application Inherits="JALVINO.BACKUP.Web.WebApiApplication" Language="C#" %>
