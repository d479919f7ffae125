<%@ Control Language="C#" AutoEventWireup="true" CodeFile="report.ascx.cs" Inherits="controls_module_report" %>
<h4><%= Report == null ? "" : HttpUtility.HtmlEncode(Report.display) %></h4>
<asp:Table ID="tblReport" runat="server" CssClass="table table-striped" />
