<%@ Control Language="C#" AutoEventWireup="true" CodeFile="composite.ascx.cs" Inherits="controls_composite_composite" %>
<div class="composite">
<!--children-->
</div>
