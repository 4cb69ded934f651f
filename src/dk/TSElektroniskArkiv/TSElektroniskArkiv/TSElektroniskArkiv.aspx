<%@ Page Language="C#" AutoEventWireup="true" Inherits="talrenix.dk.Transportlag.TSElektroniskArkiv.TSElektroniskArkiv" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Elektronisk Arkiv</title>
</head>
<body>
    <form id="frmElektroniskArkiv" runat="server">
        <asp:HyperLink ID="hylType" runat="server" />
        <asp:HyperLink ID="hylVersion" runat="server" />
        <asp:HyperLink ID="hylXml" runat="server" Text="Original XML..." Target="_blank" />
        <asp:TreeView ID="tvAppResponse" runat="server" />
        <asp:TreeView ID="tvTiff" runat="server" />
        <asp:Panel ID="panMessage" runat="server">
            <asp:Label ID="lblMessage" runat="server" />
        </asp:Panel>
    </form>
</body>
</html>
