using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.3038"),
 DebuggerStepThrough,
 DesignerCategory("code"),
 WebServiceBinding(Name="BuzonFiscalCorporativoBinding", 
     Namespace="http://www.buzonfiscal.com/bf/ws/bfcorp/2")]
public class BuzonFiscalCorporativoWS : SoapHttpClientProtocol {
    
    private SendOrPostCallback GeneraCFDOperationCompleted;
    private SendOrPostCallback CancelaCFDOperationCompleted;
    private SendOrPostCallback GeneraReporteMensualOperationCompleted;
    
    public event GeneraCFDCompletedEventHandler GeneraCFDCompleted;
    
    public event CancelaCFDCompletedEventHandler CancelaCFDCompleted;
    
    public event GeneraReporteMensualCompletedEventHandler GeneraReporteMensualCompleted;
    
    public BuzonFiscalCorporativoWS() {
        this.Url = "http://demo.negocios.buzonfiscal.com/ws/BuzonFiscalCorporativoWS";
    }
    
    [SoapDocumentMethod("http://www.buzonfiscal.com/bf/ws/bfcorp/2/GeneraCFDv2", 
        Use=SoapBindingUse.Literal, 
        ParameterStyle=SoapParameterStyle.Bare)]
    [return: XmlElement("ResponseGeneraCFD", Namespace="http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
    public ResponseGeneraCFDType GeneraCFD([XmlElement(Namespace="http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")] RequestGeneraCFDType RequestGeneraCFD) {
        object[] results = this.Invoke("GeneraCFD", new object[] {
                    RequestGeneraCFD});
        return ((ResponseGeneraCFDType)(results[0]));
    }
    
    public System.IAsyncResult BeginGeneraCFD(RequestGeneraCFDType RequestGeneraCFD, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("GeneraCFD", new object[] {
                    RequestGeneraCFD}, callback, asyncState);
    }
    
    public ResponseGeneraCFDType EndGeneraCFD(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ResponseGeneraCFDType)(results[0]));
    }
    
    public void GeneraCFDAsync(RequestGeneraCFDType RequestGeneraCFD) {
        this.GeneraCFDAsync(RequestGeneraCFD, null);
    }
    
    public void GeneraCFDAsync(RequestGeneraCFDType RequestGeneraCFD, object userState) {
        if ((this.GeneraCFDOperationCompleted == null)) {
            this.GeneraCFDOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGeneraCFDOperationCompleted);
        }
        this.InvokeAsync("GeneraCFD", new object[] {
                    RequestGeneraCFD}, this.GeneraCFDOperationCompleted, userState);
    }
    
    private void OnGeneraCFDOperationCompleted(object arg) {
        if ((this.GeneraCFDCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.GeneraCFDCompleted(this, new GeneraCFDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [SoapDocumentMethod("http://www.buzonfiscal.com/bf/ws/bfcorp/2/CancelaCFD", 
        Use=SoapBindingUse.Literal, 
        ParameterStyle=SoapParameterStyle.Bare)]
    [return: XmlElement("ResponseCancelaCFD", Namespace="http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
    public ResponseCancelaCFDType CancelaCFD([XmlElement(Namespace="http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")] RequestCancelaCFDType RequestCancelaCFD) {
        object[] results = this.Invoke("CancelaCFD", new object[] {
                    RequestCancelaCFD});
        return ((ResponseCancelaCFDType)(results[0]));
    }
    
    public System.IAsyncResult BeginCancelaCFD(RequestCancelaCFDType RequestCancelaCFD, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("CancelaCFD", new object[] {
                    RequestCancelaCFD}, callback, asyncState);
    }
    
    public ResponseCancelaCFDType EndCancelaCFD(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ResponseCancelaCFDType)(results[0]));
    }
    
    public void CancelaCFDAsync(RequestCancelaCFDType RequestCancelaCFD) {
        this.CancelaCFDAsync(RequestCancelaCFD, null);
    }
    
    public void CancelaCFDAsync(RequestCancelaCFDType RequestCancelaCFD, object userState) {
        if ((this.CancelaCFDOperationCompleted == null)) {
            this.CancelaCFDOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCancelaCFDOperationCompleted);
        }
        this.InvokeAsync("CancelaCFD", new object[] {
                    RequestCancelaCFD}, this.CancelaCFDOperationCompleted, userState);
    }
    
    private void OnCancelaCFDOperationCompleted(object arg) {
        if ((this.CancelaCFDCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.CancelaCFDCompleted(this, new CancelaCFDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [SoapDocumentMethod("http://www.buzonfiscal.com/bf/ws/bfcorp/2/GeneraReporteMensual", 
        Use=SoapBindingUse.Literal, 
        ParameterStyle=SoapParameterStyle.Bare)]
    [return: XmlElement("ResponseReporteMensual", Namespace="http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
    public ResponseReporteMensualType GeneraReporteMensual([XmlElement(Namespace="http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")] RequestReporteMensualType RequestReporteMensual) {
        object[] results = this.Invoke("GeneraReporteMensual", new object[] {
                    RequestReporteMensual});
        return ((ResponseReporteMensualType)(results[0]));
    }
    
    public System.IAsyncResult BeginGeneraReporteMensual(RequestReporteMensualType RequestReporteMensual, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("GeneraReporteMensual", new object[] {
                    RequestReporteMensual}, callback, asyncState);
    }
    
    public ResponseReporteMensualType EndGeneraReporteMensual(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ResponseReporteMensualType)(results[0]));
    }
    
    public void GeneraReporteMensualAsync(RequestReporteMensualType RequestReporteMensual) {
        this.GeneraReporteMensualAsync(RequestReporteMensual, null);
    }
    
    public void GeneraReporteMensualAsync(RequestReporteMensualType RequestReporteMensual, object userState) {
        if ((this.GeneraReporteMensualOperationCompleted == null)) {
            this.GeneraReporteMensualOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGeneraReporteMensualOperationCompleted);
        }
        this.InvokeAsync("GeneraReporteMensual", new object[] {
                    RequestReporteMensual}, this.GeneraReporteMensualOperationCompleted, userState);
    }
    
    private void OnGeneraReporteMensualOperationCompleted(object arg) {
        if ((this.GeneraReporteMensualCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.GeneraReporteMensualCompleted(this, new GeneraReporteMensualCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}
