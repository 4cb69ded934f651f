<%@ Page Language="C#" AutoEventWireup="true" Inherits="TSMockup.TSMockup" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>TSMockup</title>
</head>
<body>
	<form id="frmTSMockup" runat="server">
		<asp:HyperLink ID="hylHelp" runat="server" Text="Hjælp" NavigateUrl="TSMockupSend.asmx" />
		<asp:HyperLink ID="hylVersion" runat="server" />
		<asp:RadioButtonList ID="RadioButtonList1" runat="server">
			<asp:ListItem Text="Modtag test (ReceiveDocument)" Selected="True" />
			<asp:ListItem Text="Send test (SendDocument)" />
		</asp:RadioButtonList>
		<asp:Label ID="lblEANFrom" runat="server" Text="Fra EAN:" />
		<asp:TextBox ID="txtEANFrom" runat="server" />
		<asp:DropDownList ID="ddlEANFrom" runat="server" AutoPostBack="True" OnSelectedIndexChanged="ddlEANFrom_SelectedIndexChanged" />
		<asp:Label ID="lblEANTo" runat="server" Text="Til EAN:" />
		<asp:TextBox ID="txtEANTo" runat="server" />
		<asp:DropDownList ID="ddlEANTo" runat="server" AutoPostBack="True" OnSelectedIndexChanged="ddlEANTo_SelectedIndexChanged" />
		<asp:Label ID="lblEndpoint" runat="server" Text="Endpoint:" />
		<asp:DropDownList ID="ddlEndPoint" runat="server" AutoPostBack="True" OnSelectedIndexChanged="ddlEndPoint_SelectedIndexChanged" />
		<asp:Button ID="butSendFile" runat="server" Text="Send fil" OnClick="butSendFile_Click" />
		<asp:Label ID="lblIOC" runat="server" Text="IO controller:" />
		<asp:DropDownList ID="ddlIOC" runat="server" AutoPostBack="True" OnSelectedIndexChanged="ddlIOC_SelectedIndexChanged" />
		<asp:Button ID="butSendTxtbox" runat="server" Text="Send tekst" OnClick="butSendTxtbox_Click" />
		<asp:Label ID="labXmlFile" runat="server" Text="XML fil:" />
		<asp:FileUpload ID="fulDocument" runat="server" />
		<asp:Button ID="butCopy" runat="server" Text="Kopier" OnClick="butCopy_Click" />
		<asp:Label ID="labDummy" runat="server" Text="Sti på serveren:" />
		<asp:TextBox ID="txtDocument" runat="server" />
		<asp:Label ID="lblCertificate" runat="server" Text="Certifikat:" />
		<asp:DropDownList ID="ddlCert" runat="server" AutoPostBack="True" OnSelectedIndexChanged="ddlCert_SelectedIndexChanged" />
		<asp:Label ID="labDummy2" runat="server" Text="Emne:" />
		<asp:TextBox ID="txtCertSubject" runat="server" />
		<asp:Panel ID="panMessage" runat="server" Visible="False">
			<asp:TextBox ID="txtMessage" runat="server" TextMode="MultiLine" />
		</asp:Panel>
		<asp:Label ID="labXmlDocument" runat="server" Text="XML dokument:" />
		<asp:Panel ID="panXmlDocument" runat="server">
			<asp:TextBox ID="txtXmlDocument" runat="server" TextMode="MultiLine" OnTextChanged="txtXmlDocument_TextChanged" />
		</asp:Panel>
		<asp:Label ID="lblResult" runat="server" Text="Resultat:" />
		<asp:Panel ID="panResult" runat="server">
			<asp:TextBox ID="txtResult" runat="server" TextMode="MultiLine" />
		</asp:Panel>
	</form>
</body>
</html>
