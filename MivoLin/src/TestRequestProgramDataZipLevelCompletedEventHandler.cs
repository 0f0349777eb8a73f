#pragma warning disable 1591

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void TestRequestProgramDataZipLevelCompletedEventHandler(object sender, TestRequestProgramDataZipLevelCompletedEventArgs e);

#pragma warning restore 1591
