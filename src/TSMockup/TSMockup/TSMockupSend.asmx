<%@ WebService Language="C#" Class="talrenix.dk.Transportlag.TSSendController.TSMockupSend" %>
