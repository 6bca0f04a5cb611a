<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.MelriNo.Web.FrmPrint02" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="MelriNo.Web" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>年度用計預（預估）報表</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>截止日期 <asp:TextBox ID="TBEDate" runat="server" /><ComponentArt:Calendar ID="UCEDate" runat="server" /></p>
        <p><asp:Label ID="Label2" runat="server" Text="經費單位" /> <asp:DropDownList ID="DDLBgtDep" runat="server" /></p>
        <p>計畫 <asp:ListBox ID="DDLPlan" runat="server" SelectionMode="Multiple" Rows="10" /></p>
        <p>金額種類
            <asp:CheckBox ID="CBBgt" runat="server" Text="預算數" />
            <asp:CheckBox ID="CBBgtMonth" runat="server" Text="累計分配數" />
            <asp:CheckBox ID="CBActRP" runat="server" Text="動支實支數" />
            <asp:CheckBox ID="CBActTP" runat="server" Text="動支暫付數" />
            <asp:CheckBox ID="CBAccRP" runat="server" Text="實支數" />
            <asp:CheckBox ID="CBAccTP" runat="server" Text="暫付數" /></p>
        <p><asp:CheckBox ID="CBDelOulMoneyZero" runat="server" Text="不印金額為零的科目" />
            <asp:CheckBox ID="CBColMerge" runat="server" Text="合併標題儲存格" Checked="true" /></p>
        <input type="hidden" id="hdfDownloadToken" runat="server" />
        <asp:Button ID="BtnPrint" runat="server" Text="列印" OnClick="BtnPrint_Click" />
    </form>
</body>
</html>
