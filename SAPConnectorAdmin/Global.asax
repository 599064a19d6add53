<%@ Application Language="C#" Inherits="SAPConnectorAdmin.Global" %>
