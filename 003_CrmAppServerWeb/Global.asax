<%@ Application Language="C#" Inherits="CrmAppServerWeb.Global" %>
