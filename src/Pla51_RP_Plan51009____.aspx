<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.MelriNo.Web.FrmPrint01" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="MelriNo.Web" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>計畫執行報表</title>
</head>
<body>
    <form id="form1" runat="server">
        <input type="hidden" id="TBGroupFiled" runat="server" />
        <input type="hidden" id="hdfDownloadToken" runat="server" />
        <table id="TABLE1" runat="server">
            <tr><td><asp:Label ID="LBYear" runat="server" Text="年度" /></td><td><asp:DropDownList ID="DDLAcmYear" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label2" runat="server" Text="日期" /></td>
                <td><asp:TextBox ID="TBBDate" runat="server" /><ComponentArt:Calendar ID="UCBDate" runat="server" /> ~
                    <asp:TextBox ID="TBEDate" runat="server" /><ComponentArt:Calendar ID="UCEDate" runat="server" />
                    <asp:CheckBox ID="CBMonthly" runat="server" Text="按月" /></td></tr>
            <tr><td><asp:Label ID="Label1" runat="server" Text="分類條件" /></td>
                <td><asp:ListBox ID="ListBox1" runat="server" Rows="4" ondblclick="MoveGroupItem(this, 'ListBox2')" />
                    <asp:ListBox ID="ListBox2" runat="server" Rows="4" ondblclick="MoveGroupItem(this, 'ListBox1')">
                        <asp:ListItem Value="計">計畫</asp:ListItem>
                        <asp:ListItem Value="用">用途別</asp:ListItem>
                        <asp:ListItem Value="預">經費單位</asp:ListItem>
                        <asp:ListItem Value="門">經資門</asp:ListItem>
                    </asp:ListBox></td></tr>
            <tr><td>經費組室</td><td><asp:DropDownList ID="DDLTeamName" runat="server" /></td></tr>
            <tr><td>經費單位</td><td><asp:DropDownList ID="DDLBgtDep" runat="server" /></td></tr>
            <tr><td>執行單位</td><td><asp:DropDownList ID="DDLWorkDep" runat="server" /></td></tr>
            <tr><td>帳戶別</td><td><asp:DropDownList ID="DDLAccKind" runat="server" /></td></tr>
            <tr><td>預算來源</td><td><asp:DropDownList ID="DDLBgtSource" runat="server" /></td></tr>
            <tr><td>控帳業務別</td><td><asp:DropDownList ID="DDLBiz" runat="server" /></td></tr>
            <tr><td>經辦人</td><td><asp:TextBox ID="TBStaffName" runat="server" /></td></tr>
            <tr><td>文號</td><td><asp:TextBox ID="TBacmWordNum" runat="server" /></td></tr>
            <tr><td>案號</td><td><asp:TextBox ID="TBCaseNo" runat="server" /></td></tr>
            <tr><td>摘要</td><td><asp:TextBox ID="TBMemo" runat="server" /> <asp:CheckBox ID="CBMemoType" runat="server" Text="摘要" /></td></tr>
            <tr><td><asp:Label ID="LBPayName" runat="server" Text="受款人" /></td><td><asp:TextBox ID="TBPayName" runat="server" /></td></tr>
            <tr><td>會簽狀態</td><td><asp:DropDownList ID="DDLVisa" runat="server">
                    <asp:ListItem Value="">全部</asp:ListItem><asp:ListItem Value="0">未會簽</asp:ListItem><asp:ListItem Value="1">已會簽</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td>支付狀態</td><td><asp:DropDownList ID="DDLPay" runat="server">
                    <asp:ListItem Value="">全部</asp:ListItem><asp:ListItem Value="0">未支付</asp:ListItem><asp:ListItem Value="1">已支付</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td>計畫</td><td><asp:ListBox ID="DDLPlan" runat="server" SelectionMode="Multiple" Rows="8" />
                    <asp:CheckBoxList ID="CBLPlanLevel" runat="server" RepeatDirection="Horizontal">
                        <asp:ListItem Value="2">主要計畫</asp:ListItem><asp:ListItem Value="3">工作計畫</asp:ListItem><asp:ListItem Value="4">子計畫</asp:ListItem>
                    </asp:CheckBoxList>
                    <asp:CheckBox ID="CBPlanKind" runat="server" Text="經資門" /></td></tr>
            <tr><td>用途別</td><td><asp:DropDownList ID="DDLOul" runat="server" />
                    <asp:CheckBoxList ID="CBLOulLevel" runat="server" RepeatDirection="Horizontal">
                        <asp:ListItem Value="2">第二級</asp:ListItem><asp:ListItem Value="3">第三級</asp:ListItem><asp:ListItem Value="4">第四級</asp:ListItem>
                    </asp:CheckBoxList>
                    <asp:CheckBox ID="CBOulKind" runat="server" Text="經資門" /></td></tr>
            <tr><td>選項</td><td>
                    <asp:CheckBox ID="CBShowLevel" runat="server" Text="顯示上層" />
                    <asp:CheckBox ID="CBBidMoney" runat="server" Text="發包金額" />
                    <asp:CheckBox ID="CBBidLeft" runat="server" Text="標餘款" />
                    <asp:CheckBox ID="CBOffSetLeft" runat="server" Text="沖銷餘額" />
                    <asp:CheckBox ID="CBCloseLeft" runat="server" Text="結案餘額" />
                    <asp:CheckBox ID="CBAccNo" runat="server" Text="帳號" />
                    <asp:CheckBox ID="CBOrderFlag" runat="server" Text="排序" />
                    <asp:CheckBox ID="CBDownLoad" runat="server" Text="下載" Checked="true" />
                    最多筆數 <asp:TextBox ID="TBMaxRec" runat="server" /></td></tr>
        </table>
        <asp:Button ID="BtnPrint" runat="server" Text="列印" OnClick="BtnPrint_Click" />
        <asp:GridView ID="GridView1" runat="server" />
    </form>
    <script type="text/javascript">
        // 分類條件: a double-click moves the item to the other list; TBGroupFiled holds ListBox1's values in order
        function MoveGroupItem(list, toId) {
            if (list.selectedIndex < 0) return;
            document.getElementById(toId).appendChild(list.options[list.selectedIndex]);
            var groups = "", items = document.getElementById("ListBox1").options;
            for (var i = 0; i < items.length; i++) groups += items[i].value;
            document.getElementById("TBGroupFiled").value = groups;
        }
        // a moved item was not rendered in the list it sits in now: post no selection, which event validation would refuse
        document.getElementById("form1").addEventListener("submit", function () {
            document.getElementById("ListBox1").selectedIndex = -1;
            document.getElementById("ListBox2").selectedIndex = -1;
        });
    </script>
</body>
</html>
