<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="VelviRa.Default" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <title>Examination Results</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h1>Examination Results</h1>
        <div id="divcgpa" runat="server">
            Course: <asp:DropDownList ID="ddlcourse" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlcourse_SelectedIndexChanged" />
            Registration No: <asp:TextBox ID="txtRegNo" runat="server" />
            <asp:TextBox ID="txtCaptcha" runat="server" />
            <asp:Label ID="lbCaptchErr" runat="server" />
            <button id="btnresult" runat="server" onserverclick="btnresult_ServerClick">View Result</button>
            <button id="btnshow" runat="server" onserverclick="btnshow_ServerClick">View Result</button>
        </div>

        <div id="divExam" runat="server">
            <p>Registration No: <asp:Label ID="lbreg" runat="server" /></p>
            <p id="divSname" runat="server">Name: <asp:Label ID="lbname" runat="server" /></p>
            <p>Course: <asp:Label ID="lbcrs" runat="server" /></p>
            <p id="divbatch" runat="server">Batch: <asp:Label ID="lbbatch" runat="server" /></p>

            <div id="divmbbs" runat="server">
                <asp:DataList ID="dtmbbs" runat="server" OnItemDataBound="dtmbbs_ItemDataBound">
                    <ItemTemplate>
                        <h3><%# Eval("EXAM_NAME") %></h3>
                        <asp:DataList ID="dtSub_mbbs" runat="server">
                            <HeaderTemplate>Subject | Theory | Viva | Theory IA | Theory Total | Practical | Practical IA | Practical Total</HeaderTemplate>
                            <ItemTemplate><%# Eval("SUBJECT") %> | <%# Eval("TH") %> | <%# Eval("VIVA") %> | <%# Eval("THIN") %> | <%# Eval("THTTL") %> | <%# Eval("PR") %> | <%# Eval("PRIN") %> | <%# Eval("PRTTL") %></ItemTemplate>
                        </asp:DataList>
                        <asp:DataList ID="dtgtl" runat="server">
                            <ItemTemplate>Grand Total: <%# Eval("GTTL") %> Remarks: <%# Eval("REMARKS") %></ItemTemplate>
                        </asp:DataList>
                    </ItemTemplate>
                </asp:DataList>
            </div>

            <div id="divmdms" runat="server">
                <asp:DataList ID="dtmdms" runat="server" OnItemDataBound="dtmdms_ItemDataBound">
                    <ItemTemplate>
                        <h3><%# Eval("EXAM_NAME") %></h3>
                        <asp:DataList ID="dtSub_mdms" runat="server" OnItemDataBound="dtSub_mdms_ItemDataBound">
                            <ItemTemplate>
                                <asp:Label ID="lb0" runat="server" />: <%# Eval("S_SPECIAL") %><br />
                                <asp:Label ID="lb1" runat="server" />: <%# Eval("PAPER1") %><br />
                                <asp:Label ID="lb2" runat="server" />: <%# Eval("PAPER2") %><br />
                                <asp:Label ID="lb3" runat="server" />: <%# Eval("PAPER3") %><br />
                                <asp:Label ID="lb4" runat="server" />: <%# Eval("PAPER4") %><br />
                                <asp:Label ID="lbt" runat="server" />: <%# Eval("TOTAL") %><br />
                                <asp:Label ID="lb5" runat="server" />: <%# Eval("PCV") %><br />
                                <asp:Label ID="lbgt" runat="server" />: <%# Eval("GRANDTOTAL") %><br />
                                <asp:Label ID="lbrem" runat="server" />: <%# Eval("REMARKS") %>
                            </ItemTemplate>
                        </asp:DataList>
                    </ItemTemplate>
                </asp:DataList>
            </div>

            <div id="divbsc" runat="server">
                <asp:DataList ID="dtbsc" runat="server" OnItemDataBound="dtbsc_ItemDataBound">
                    <ItemTemplate>
                        <h3><%# Eval("EXAM_NAME") %></h3>
                        <asp:DataList ID="dtSub_bsc" runat="server">
                            <HeaderTemplate>Subject | University | Theory IA | Theory Total | Practical | Practical IA | Practical Total</HeaderTemplate>
                            <ItemTemplate><%# Eval("SUBJECT") %> | <%# Eval("UM") %> | <%# Eval("TH_I") %> | <%# Eval("TH_TTL") %> | <%# Eval("PRA") %> | <%# Eval("PRA_I") %> | <%# Eval("PRA_TTL") %></ItemTemplate>
                        </asp:DataList>
                        <asp:DataList ID="dtbsc_gtl" runat="server">
                            <ItemTemplate>Grand Total: <%# Eval("GTTL") %> Remarks: <%# Eval("REMARKS") %></ItemTemplate>
                        </asp:DataList>
                    </ItemTemplate>
                </asp:DataList>
            </div>

            <div id="divmsc" runat="server">
                <asp:DataList ID="dtmsc" runat="server" OnItemDataBound="dtmsc_ItemDataBound">
                    <ItemTemplate>
                        <h3><%# Eval("EXAM_NAME") %></h3>
                        <asp:DataList ID="dtSub_msc" runat="server">
                            <HeaderTemplate>Subject | University | Theory IA | Theory Total | Practical | Practical IA | Practical Total</HeaderTemplate>
                            <ItemTemplate><%# Eval("SUBJECT") %> | <%# Eval("UM") %> | <%# Eval("TH_I") %> | <%# Eval("TH_TTL") %> | <%# Eval("PRA") %> | <%# Eval("PRA_I") %> | <%# Eval("PRA_TTL") %></ItemTemplate>
                        </asp:DataList>
                        <asp:DataList ID="dtmsc_gtl" runat="server">
                            <ItemTemplate>Grand Total: <%# Eval("GTTL") %> Remarks: <%# Eval("REMARKS") %></ItemTemplate>
                        </asp:DataList>
                    </ItemTemplate>
                </asp:DataList>
            </div>

            <div id="divbpt" runat="server">
                <asp:DataList ID="dtbpt" runat="server" OnItemDataBound="dtbpt_ItemDataBound">
                    <ItemTemplate>
                        <h3><%# Eval("EXAM_NAME") %></h3>
                        <asp:DataList ID="dtSub_bpt" runat="server">
                            <HeaderTemplate>Subject | Theory | Theory IA | Theory Total | Practical | Practical IA | Practical Total</HeaderTemplate>
                            <ItemTemplate><%# Eval("SUBJECT") %> | <%# Eval("TH") %> | <%# Eval("TH_I") %> | <%# Eval("TH_TTL") %> | <%# Eval("PRA") %> | <%# Eval("PRA_I") %> | <%# Eval("PRA_TTL") %></ItemTemplate>
                        </asp:DataList>
                        <asp:DataList ID="dtbpt_gtl" runat="server">
                            <ItemTemplate>Grand Total: <%# Eval("GTTL") %> Remarks: <%# Eval("REMARKS") %></ItemTemplate>
                        </asp:DataList>
                    </ItemTemplate>
                </asp:DataList>
            </div>

            <div id="divmpt" runat="server">
                <asp:DataList ID="dtmpt" runat="server" OnItemDataBound="dtmpt_ItemDataBound">
                    <ItemTemplate>
                        <h3><%# Eval("EXAM_NAME") %></h3>
                        <asp:DataList ID="dtSub_mpt" runat="server">
                            <HeaderTemplate>Subject | Theory | Theory IA | Theory Total | Practical | Practical IA | Practical Total</HeaderTemplate>
                            <ItemTemplate><%# Eval("SUBJECT") %> | <%# Eval("TH") %> | <%# Eval("TH_I") %> | <%# Eval("TH_TTL") %> | <%# Eval("PRA") %> | <%# Eval("PRA_I") %> | <%# Eval("PRA_TTL") %></ItemTemplate>
                        </asp:DataList>
                        <asp:DataList ID="dtmpt_gtl" runat="server">
                            <ItemTemplate>Grand Total: <%# Eval("GTTL") %> Remarks: <%# Eval("REMARKS") %></ItemTemplate>
                        </asp:DataList>
                    </ItemTemplate>
                </asp:DataList>
            </div>

            <div id="divhumbio" runat="server">
                <asp:DataList ID="dthumbio" runat="server" OnItemDataBound="dthumbio_ItemDataBound">
                    <ItemTemplate>
                        <h3><%# Eval("EXAM_NAME") %></h3>
                        <asp:DataList ID="dtSub_humbio" runat="server">
                            <HeaderTemplate>Semester | Credits / Grade of subjects 1 to 12 | Credits | GPA | CGPA | Total Credits | NF | Total NF | Result</HeaderTemplate>
                            <ItemTemplate><%# Eval("S_SEM") %> | <%# Eval("CD_1") %> <%# Eval("GR_1") %> | <%# Eval("CD_2") %> <%# Eval("GR_2") %> | <%# Eval("CD_3") %> <%# Eval("GR_3") %> | <%# Eval("CD_4") %> <%# Eval("GR_4") %> | <%# Eval("CD_5") %> <%# Eval("GR_5") %> | <%# Eval("CD_6") %> <%# Eval("GR_6") %> | <%# Eval("CD_7") %> <%# Eval("GR_7") %> | <%# Eval("CD_8") %> <%# Eval("GR_8") %> | <%# Eval("CD_9") %> <%# Eval("GR_9") %> | <%# Eval("CD_10") %> <%# Eval("GR_10") %> | <%# Eval("CD_11") %> <%# Eval("GR_11") %> | <%# Eval("CD_12") %> <%# Eval("GR_12") %> | <%# Eval("CD") %> | <%# Eval("GPA") %> | <%# Eval("CGPA") %> | <%# Eval("TCD") %> | <%# Eval("NF") %> | <%# Eval("TNF") %> | <%# Eval("RESULT") %></ItemTemplate>
                        </asp:DataList>
                    </ItemTemplate>
                </asp:DataList>
            </div>

            <div id="divsubjectwise" runat="server">
                <asp:DataList ID="dtSubj" runat="server" OnItemDataBound="dtSubj_ItemDataBound">
                    <ItemTemplate>
                        <h3><%# Eval("EXAM_NAME") %></h3>
                        <asp:DataList ID="dtSub_subj" runat="server">
                            <HeaderTemplate>Subject | University | Internal | Total | Grade | Credit | Remark</HeaderTemplate>
                            <ItemTemplate><%# Eval("SUBJECT") %> | <%# Eval("UM") %> | <%# Eval("INTA") %> | <%# Eval("TOTAL") %> | <%# Eval("GRADE") %> | <%# Eval("CREDIT") %> | <%# Eval("REMARK") %></ItemTemplate>
                        </asp:DataList>
                    </ItemTemplate>
                </asp:DataList>
            </div>

            <div id="divdesc" runat="server">The marks shown here are for information only.</div>
        </div>

        <div id="divError" runat="server">
            No result found for registration number <asp:Label ID="lberrmsg" runat="server" />.
        </div>
    </form>
</body>
</html>
