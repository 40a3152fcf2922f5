<%@ WebHandler Language="C#" Class="BravaLia.Crm.AppServer.Interactive.WeChatInteractiveHandler" %>
