<%@ Page Title="Exam Report" Language="C#" MasterPageFile="~/AdminMaster.Master" AutoEventWireup="true" CodeBehind="Report.aspx.cs" Inherits="VelviRa.Admin.Report" %>

<asp:Content ID="Content2" ContentPlaceHolderID="MainContent" runat="server">
    <h3><asp:Label ID="lbexname" runat="server"></asp:Label></h3>
    <asp:Label ID="lbexdetail" runat="server"></asp:Label>
    <div id="divall" runat="server" visible="false">
        <asp:LinkButton ID="lnkexp" runat="server" OnClick="lnkexp_Click">Export to Excel</asp:LinkButton>
        <asp:GridView ID="dtall" runat="server" AutoGenerateColumns="true" AllowPaging="true" PageSize="10" OnPageIndexChanging="dtall_PageIndexChanging">
        </asp:GridView>
    </div>
</asp:Content>
