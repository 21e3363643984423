<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AdminLogin.aspx.cs" Inherits="VelviRa.Admin.AdminLogin" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <meta charset="utf-8" />
    <title>VelviRa - Administrator Login</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>Administrator Login</h3>
        <table>
            <tr>
                <td>User ID</td>
                <td><asp:TextBox ID="txtuserid" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>Password</td>
                <td><asp:TextBox ID="txtpass" runat="server" TextMode="Password"></asp:TextBox></td>
            </tr>
            <tr>
                <td></td>
                <td><button id="btnlogin" runat="server" onserverclick="btnlogin_ServerClick">Login</button></td>
            </tr>
        </table>
        <asp:Label ID="lberr" runat="server" ForeColor="Red"></asp:Label>
    </form>
</body>
</html>
