#pragma warning disable 1591

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void TestRequestLineupDataZipLevelCompletedEventHandler(object sender, TestRequestLineupDataZipLevelCompletedEventArgs e);

#pragma warning restore 1591
