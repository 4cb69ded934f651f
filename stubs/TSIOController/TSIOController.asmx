<%@ WebService Language="C#" Class="talrenix.dk.Transportlag.TSIOController.TSIOController" %>
