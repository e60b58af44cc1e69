/*
 * Defines the client proxy for the upload SOAP service and the record types it sends. Each Delete
 * or Save method packs its argument into an object array and hands it, with the operation name, to
 * SoapHttpClientProtocol.Invoke. Invoke serializes the call as a wrapped, literal SOAP 1.1 request
 * to the proxy's Url and raises an exception when the service answers with a fault. The record
 * classes are plain public fields that XmlSerializer writes as elements in the service's
 * namespace.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ZalreLor.dataXfer
{
    /// <summary>
    /// Web reference proxy of the upload service (SOAP 1.1, document/literal); its address is the
    /// ZalreLor_dataXfer_Service1 setting.
    /// </summary>
    [WebServiceBinding(Name = "Service1Soap", Namespace = Service1.Ns)]
    public class Service1 : SoapHttpClientProtocol
    {
        /// <summary>
        /// Every SoapAction, every request and response namespace and each record type's XmlType
        /// are built from this constant, so it must match the namespace the service expects or the
        /// calls go unrecognised.
        /// </summary>
        internal const string Ns = "http://tempuri.org/";

        /// <summary>
        /// The SoapAction is the namespace followed by the operation name; Wrapped puts the
        /// parameters inside an element named after the operation, so this call sends an empty
        /// DeleteCustomers element.
        /// </summary>
        [SoapDocumentMethod(Ns + "DeleteCustomers", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteCustomers()
        {
            // The empty array matches the method's lack of parameters; Invoke's result is
            // discarded because no method here reads a value from the response.
            Invoke("DeleteCustomers", new object[0]);
        }

        [SoapDocumentMethod(Ns + "SaveCustomers", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveCustomers(Customer[] custs)
        {
            // The array is the operation's single parameter and is serialized under an element
            // named custs, with one child element per Customer.
            Invoke("SaveCustomers", new object[] { custs });
        }

        [SoapDocumentMethod(Ns + "SavePrepaids", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SavePrepaids(Prepaid[] prepaids)
        {
            Invoke("SavePrepaids", new object[] { prepaids });
        }

        [SoapDocumentMethod(Ns + "SaveCollects", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveCollects(Collect[] collects)
        {
            Invoke("SaveCollects", new object[] { collects });
        }

        [SoapDocumentMethod(Ns + "SaveEmailList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveEmailList(EmailList[] emails)
        {
            Invoke("SaveEmailList", new object[] { emails });
        }

        [SoapDocumentMethod(Ns + "SaveTrailerList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveTrailerList(TrailerFull[] trailers)
        {
            Invoke("SaveTrailerList", new object[] { trailers });
        }

        [SoapDocumentMethod(Ns + "SaveStores", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveStores(Store[] stores)
        {
            Invoke("SaveStores", new object[] { stores });
        }

        [SoapDocumentMethod(Ns + "SaveMessage", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveMessage(Mesg mesg)
        {
            // Unlike the other Save calls, this sends a single Mesg rather than an array of
            // records.
            Invoke("SaveMessage", new object[] { mesg });
        }
    }

    /// <summary>
    /// Each public field becomes a child element named after the field.
    /// </summary>
    [XmlType(Namespace = Service1.Ns)]
    public class Customer
    {
        public string Cust_Id;
        public string St_Acctno;
        public string Comp_Name;
        public string Addr_1;
        public string Addr_2;
        public string Addr_3;
        public string Post_Code;
        public string Country;
        public string City;
        public string Province;
        public string Bill_Opt;
        public string Srv_Lvl;
        public int Bill_Frt;
        public int Bill_Dt;
        /// <summary>
        /// DateTime, int, double and bool fields are value types, so they are always written even
        /// when never set; string fields left null are left out of the XML.
        /// </summary>
        public System.DateTime Last_Used;
        public string Location;
        public System.DateTime Effective;
    }

    [XmlType(Namespace = Service1.Ns)]
    public class Prepaid
    {
        public string Name;
        public string Account;
        public string Description;
        public string Email;
        public bool Pickup;
        public string Mapping;
        public bool DefaultCarrier;
        public double MinWeight;
        public double CubeFact;
    }

    [XmlType(Namespace = Service1.Ns)]
    public class Collect
    {
        public string Name;
        public string Account;
        public string Cust_Id;
        public string Description;
        public double CubeFact;
        public double MinWeight;
        public string Mapping;
    }

    [XmlType(Namespace = Service1.Ns)]
    public class EmailList
    {
        public string Name;
        public string Account;
        public string EmailAddr;
        public string Mapping;
    }

    [XmlType(Namespace = Service1.Ns)]
    public class TrailerFull
    {
        /// <summary>
        /// TrailerId, StoreId and Quantity go as XML integers and CostAmt as a double, so the
        /// service must accept those types and not text.
        /// </summary>
        public int TrailerId;
        public int StoreId;
        public string Department;
        public string ItemId;
        public string UPCId;
        public string Descript;
        public string Color;
        public string Size;
        public string VendorId;
        public string VName;
        public double CostAmt;
        public int Quantity;
        public System.DateTime ScanDate;
        public string UserId;
        public System.DateTime RunOn;
        public System.DateTime Ending;
        public string Routing;
        public string ClaimId;
        public string Reason;
        public string Microfilm;
        public string AuthNo;
    }

    [XmlType(Namespace = Service1.Ns)]
    public class Store
    {
        public string Acctno;
        public string Store_Numb;
        public string Store_Name;
        public string Store_City;
        public string Store_Post;
        public string Location;
        public System.DateTime Effective;
        public int Survey;
        public string Email;
    }

    [XmlType(Namespace = Service1.Ns)]
    public class Mesg
    {
        public string Store_Num;
        public string Location;
        /// <summary>
        /// ToStore goes as an XML boolean, true or false.
        /// </summary>
        public bool ToStore;
        public System.DateTime Mesg_Date;
        public string MsgFrom;
        public string Subject;
        public string Message;
    }
}
