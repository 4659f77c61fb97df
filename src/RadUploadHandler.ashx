<%@ WebHandler Language="C#" Class="SilverlightPDF.Web.RadUploadHandler" %>
