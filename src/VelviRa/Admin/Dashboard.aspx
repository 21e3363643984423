<%@ Page Title="Dashboard" Language="C#" MasterPageFile="~/AdminMaster.Master" %>

<asp:Content ID="Content2" ContentPlaceHolderID="MainContent" runat="server">
    <h3>Dashboard</h3>
    <ul>
        <li><a href="PubSemResult.aspx">Upload Subject-wise Result</a></li>
        <li><a href="PublishSubject.aspx">Publish Subject Files</a></li>
        <li><a href="Report.aspx">Exam Report</a></li>
    </ul>
</asp:Content>
