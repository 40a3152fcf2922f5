namespace CRMAppServerProc.ServiceReference1 {
}
