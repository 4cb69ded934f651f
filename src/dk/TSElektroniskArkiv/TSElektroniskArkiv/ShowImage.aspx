<%@ Page Language="C#" AutoEventWireup="true" Inherits="talrenix.dk.Transportlag.TSElektroniskArkiv.ShowImage" %>
<html>
<body>
    <form id="frmShowImage" runat="server">
    </form>
</body>
</html>
