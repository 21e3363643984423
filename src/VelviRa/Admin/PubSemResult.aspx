<%@ Page Title="Upload Subject-wise Result" Language="C#" MasterPageFile="~/AdminMaster.Master" AutoEventWireup="true" CodeBehind="PubSemResult.aspx.cs" Inherits="VelviRa.Admin.PubSemResult" %>

<asp:Content ID="Content2" ContentPlaceHolderID="MainContent" runat="server">
    <h3>Upload Subject-wise Result</h3>
    <table>
        <tr>
            <td>Exam Name</td>
            <td><asp:TextBox ID="txtename" runat="server"></asp:TextBox></td>
        </tr>
        <tr>
            <td>Course</td>
            <td><asp:DropDownList ID="ddlCourse" runat="server"></asp:DropDownList></td>
        </tr>
        <tr>
            <td>Semester</td>
            <td>
                <asp:DropDownList ID="ddlsynum" runat="server">
                    <asp:ListItem Value="0">Select</asp:ListItem>
                    <asp:ListItem>1</asp:ListItem>
                    <asp:ListItem>2</asp:ListItem>
                    <asp:ListItem>3</asp:ListItem>
                    <asp:ListItem>4</asp:ListItem>
                    <asp:ListItem>5</asp:ListItem>
                    <asp:ListItem>6</asp:ListItem>
                    <asp:ListItem>7</asp:ListItem>
                    <asp:ListItem>8</asp:ListItem>
                </asp:DropDownList>
            </td>
        </tr>
        <tr>
            <td>Result Sheet (.xlsx)</td>
            <td><asp:FileUpload ID="flp1" runat="server" /></td>
        </tr>
        <tr>
            <td></td>
            <td><button id="btnsub" runat="server" onserverclick="btnsub_ServerClick">Upload</button></td>
        </tr>
    </table>
    <asp:Label ID="lberr" runat="server" ForeColor="Red"></asp:Label>
    <hr />
    <h3>Uploaded Exams</h3>
    Course
    <asp:DropDownList ID="ddlcrs" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlcourse_SelectedIndexChanged"></asp:DropDownList>
    Exam
    <asp:DropDownList ID="ddlexams" runat="server"></asp:DropDownList>
    <button id="btnshow" runat="server" onserverclick="btnshow_ServerClick">Show</button>
    <asp:DataList ID="DT_EXAM" runat="server" GridLines="Both" CellPadding="4" OnDeleteCommand="DT_EXAM_DeleteCommand">
        <HeaderTemplate>Sl. No. | Exam | Course | Semester | Uploaded By | Uploaded On</HeaderTemplate>
        <ItemTemplate>
            <%# Eval("rcount") %> |
            <a href='Report.aspx?rptid=<%# Eval("EXAM_ID") %>'><%# Eval("EXAM_NAME") %></a> |
            <%# Eval("CNAME") %> | <%# Eval("EXAM_SEM") %> | <%# Eval("UP_BY") %> | <%# Eval("EXA_UP_DT") %>
            <asp:Label ID="idexam" runat="server" Text='<%# Eval("EXAM_ID") %>' Visible="false"></asp:Label>
            <asp:Label ID="idfile" runat="server" Text='<%# Eval("EXAM_FILE_NAME") %>' Visible="false"></asp:Label>
            | <asp:LinkButton ID="lnkdelete" runat="server" CommandName="Delete">Delete</asp:LinkButton>
        </ItemTemplate>
    </asp:DataList>
</asp:Content>
