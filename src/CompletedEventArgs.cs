// Event arguments of the asynchronous completion delegates declared in src/ (wsdl.exe style).
// Result is typed as the operation's return where the client operation exists in src/, else object;
// "cancelar" is object because two clients (Timbrado, TimbradoService) return different types.
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class GeneraCFDCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal GeneraCFDCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public ResponseGeneraCFDType Result { get { this.RaiseExceptionIfNecessary(); return (ResponseGeneraCFDType)results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class CancelaCFDCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal CancelaCFDCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public ResponseCancelaCFDType Result { get { this.RaiseExceptionIfNecessary(); return (ResponseCancelaCFDType)results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class GeneraReporteMensualCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal GeneraReporteMensualCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public ResponseReporteMensualType Result { get { this.RaiseExceptionIfNecessary(); return (ResponseReporteMensualType)results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class acuseCancelacionCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal acuseCancelacionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class acuseReciboCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal acuseReciboCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class cancelCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal cancelCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public cancelResponse Result { get { this.RaiseExceptionIfNecessary(); return (cancelResponse)results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class cancelarBase64CompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal cancelarBase64CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class cancelarCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal cancelarCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class cancelarConOpcionesCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal cancelarConOpcionesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class cfdiPorUUIDCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal cfdiPorUUIDCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class get_receiptCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal get_receiptCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class out_cancelCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal out_cancelCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class query_pendingCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal query_pendingCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class query_pending_cancellationCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal query_pending_cancellationCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class quick_stampCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal quick_stampCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class stampCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal stampCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public stampResponse Result { get { this.RaiseExceptionIfNecessary(); return (stampResponse)results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class stampedCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal stampedCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class statusCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal statusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class timbradoCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal timbradoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public string Result { get { this.RaiseExceptionIfNecessary(); return (string)results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class timbradoConOpcionesCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal timbradoConOpcionesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class timbradoPruebaCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal timbradoPruebaCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class timbradoPruebaConOpcionesCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal timbradoPruebaConOpcionesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class timbrarBase64CompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal timbrarBase64CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public object Result { get { this.RaiseExceptionIfNecessary(); return results[0]; } }
}

[GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
public class timbrarCompletedEventArgs : AsyncCompletedEventArgs
{
    private readonly object[] results;
    internal timbrarCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
    public CFDICertificacion Result { get { this.RaiseExceptionIfNecessary(); return (CFDICertificacion)results[0]; } }
}

namespace CFDi
{
    [GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
    public class timbradoCFDCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;
        internal timbradoCFDCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public TimbreFiscalDigital Result { get { this.RaiseExceptionIfNecessary(); return (TimbreFiscalDigital)results[0]; } }
    }
}
