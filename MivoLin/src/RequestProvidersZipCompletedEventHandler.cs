#pragma warning disable 1591

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void RequestProvidersZipCompletedEventHandler(object sender, RequestProvidersZipCompletedEventArgs e);

#pragma warning restore 1591
