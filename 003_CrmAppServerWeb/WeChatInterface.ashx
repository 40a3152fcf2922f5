<%@ WebHandler Language="C#" Class="CrmAppServerWeb.WeChatInterface" %>
