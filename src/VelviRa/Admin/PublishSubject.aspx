<%@ Page Title="Publish Subject Files" Language="C#" MasterPageFile="~/AdminMaster.Master" AutoEventWireup="true" CodeBehind="PublishSubject.aspx.cs" Inherits="VelviRa.Admin.PublishSubject" %>

<asp:Content ID="Content2" ContentPlaceHolderID="MainContent" runat="server">
    <h3>Create Exam</h3>
    Exam Name
    <asp:TextBox ID="txtename" runat="server"></asp:TextBox>
    <button id="btncreate" runat="server" onserverclick="btncreate_ServerClick">Create</button>
    <hr />
    <h3>Publish Subject Files</h3>
    <table>
        <tr>
            <td>Exam</td>
            <td><asp:DropDownList ID="ddlExam" runat="server"></asp:DropDownList></td>
        </tr>
        <tr>
            <td>Course</td>
            <td><asp:DropDownList ID="ddlCourse" runat="server"></asp:DropDownList></td>
        </tr>
        <tr>
            <td>Semester</td>
            <td>
                <asp:DropDownList ID="ddlsynum" runat="server">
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
            <td>Subject Files (.htm, .html)</td>
            <td><input type="file" id="flpsub" name="flpsub" multiple="multiple" /></td>
        </tr>
        <tr>
            <td></td>
            <td><button id="btnsub" runat="server" onserverclick="btnsub_ServerClick">Publish</button></td>
        </tr>
    </table>
    <hr />
    <asp:DataList ID="DT_EXAM" runat="server" GridLines="Both" CellPadding="4" OnItemDataBound="DT_EXAM_ItemDataBound">
        <HeaderTemplate>Sl. No. | Exam | Course | Semester | Subjects | Published By | Published On</HeaderTemplate>
        <ItemTemplate>
            <%# Eval("rcount") %> | <%# Eval("EXAM_NAME") %> | <%# Eval("COURSE_NAME") %> | <%# Eval("SEM") %> |
            <asp:Literal ID="lit1" runat="server"></asp:Literal> |
            <%# Eval("UP_BY") %> | <%# Eval("EXA_UP_DT") %>
        </ItemTemplate>
    </asp:DataList>
</asp:Content>
