<%@ Application Inherits="ServiceCensusCore.MvcApplication" %>
