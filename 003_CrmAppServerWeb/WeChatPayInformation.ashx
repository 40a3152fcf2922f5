<%@ WebHandler Language="C#" Class="BravaLia.Crm.AppServer.Web.WeChatPay" %>
