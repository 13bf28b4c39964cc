<%@ Page Language="C#" %>
<%@ Register TagPrefix="sc" Namespace="SOLDETIX.ServerControls" Assembly="SOLDETIX.ServerControls" %>
<%@ Register TagPrefix="s" Namespace="SOLDETIX" Assembly="SOLDETIX" %>
<html>
<body>
  <p>SOLDETIX.ServerControls.Thumbnail, 120 wide:</p>
  <sc:Thumbnail runat="server" ImageUrl="images/sample.png" ThumbFolder="thumbs" ThumbWidth="120" ErrorImage="images/sample.png" Log="true" />
  <p>SOLDETIX.Thumbnail, 80 x 80:</p>
  <s:Thumbnail runat="server" ImageUrl="images/sample.png" ThumbFolder="previews" ThumbWidth="80" ThumbHeight="80" />
</body>
</html>
