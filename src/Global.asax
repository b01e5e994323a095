<%@ Application Inherits="Ixvera.Ctlrsvc.FileExchanger.WebApiApplication" Language="C#" %>
