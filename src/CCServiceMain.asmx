<%@ WebService Language="C#" Class="FilterWebService.CCServiceMain" %>
