<%@ Page Language="C#" AutoEventWireup="true" Inherits="CrmAppServerWeb.WebForm1" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>WebForm1</title>
</head>
<body>
    <form id="form1" runat="server">
        <div>
        </div>
    </form>
</body>
</html>
