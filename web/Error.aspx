<%@ Page Language="C#" AutoEventWireup="true" %>
<!DOCTYPE html>
<html>
<head><title>Error</title></head>
<body>
    <h1>An error occurred</h1>
    <p><a href="/admin">Back to sign-in</a></p>
</body>
</html>
