using System.Collections.Generic;

namespace IxbeVik.Models
{
    /// <summary>
    /// The pending list reply: the rows of one applicant or of one officer.
    /// </summary>
    public class dtoDSCList
    {
        public bool status { get; set; }
        public string message { get; set; }
        public List<DSCList> _LstDSCList { get; set; }
    }

    /// <summary>
    /// One pending row. The properties are declared in the grid's column order.
    /// </summary>
    public class DSCList
    {
        public string application_id { get; set; }
        public string name { get; set; }
        public string cert_class { get; set; }
        public string user_type { get; set; }
        public string usage_type { get; set; }
        public string cert_type { get; set; }
        public string validity_year { get; set; }
        public string registration_date { get; set; }
        public string dsc_download_status { get; set; }
        public string p12_download_status { get; set; }
        public string challenge_code { get; set; }
        public string reissuance_status { get; set; }
    }

    public class RADSC
    {
        public string loginid { get; set; }
    }

    public class Applicant
    {
        public string Application_id { get; set; }
        public string Challenge_Code { get; set; }
    }

    /// <summary>
    /// The validity years of an application, comma-separated in years.
    /// </summary>
    public class ApplicantResult
    {
        public string msg { get; set; }
        public string years { get; set; }
    }

    public class ApplicantYear : Applicant
    {
        public string Year { get; set; }
    }

    public class ApplicantYearResult
    {
        public bool status { get; set; }
        public string msg { get; set; }
    }
}

namespace IxbeVik
{
    public class RALoginVal
    {
        public string status { get; set; }
        public string message { get; set; }
        public string loginid { get; set; }
        public string sessionid { get; set; }
        public string rndno { get; set; }
    }

    public class AppVersion
    {
        public string App_version { get; set; }
    }

    public class AppVersionResult
    {
        public bool status { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// The issuance information request.
    /// </summary>
    public class TokenNo
    {
        public string Application_id { get; set; }
        public string Challenge_Code { get; set; }
        public int ResponseCode { get; set; }
        public string CertTypeEx { get; set; }
    }

    /// <summary>
    /// The issuance information reply. On failure message.commonName carries the service's text.
    /// </summary>
    public class ParamIssuance
    {
        public string success { get; set; }
        public ParamMessage message { get; set; }
    }

    /// <summary>
    /// The same reply, kept as the source of the subject fields of the CSR.
    /// </summary>
    public class ParamResponse : ParamIssuance
    {
    }

    public class ParamMessage
    {
        public string commonName { get; set; }
        public string CertType { get; set; }
        public string emailAddress { get; set; }
        public string application_id { get; set; }
        public string title { get; set; }
        public string serialNumber { get; set; }
        public string countryName { get; set; }
        public string telephoneNumber { get; set; }
        public string stateOrProvinceName { get; set; }
        public string postalCode { get; set; }
        public string organizationName { get; set; }
        public string organizationalUnitName { get; set; }
        public string organisationidentifier { get; set; }
    }

    /// <summary>
    /// Sends the PFX password with the application, for the encryption and document signer files.
    /// </summary>
    public class EncrPost
    {
        public string application_id { get; set; }
        public string challenge_code { get; set; }
        public string certpass { get; set; }
        public string realeseyear { get; set; }
    }

    public class EncrResponce
    {
        public string status { get; set; }
        public string message { get; set; }
        public string path { get; set; }
    }

    /// <summary>
    /// The result report sent after each download.
    /// </summary>
    public class AppID
    {
        public string applicationid { get; set; }
        public string token_serial_no { get; set; }
        public string token_name { get; set; }
        public string logs { get; set; }
        public long KeyID { get; set; }
        public int CerStep { get; set; }
        public int ResponseCode { get; set; }
    }

    public class GetcertResponce
    {
        public string status { get; set; }
        public string message { get; set; }
        public string Certfile { get; set; }
    }

    /// <summary>
    /// The getcsrfile reply: message.cerpath is the address of the issued certificate.
    /// </summary>
    public class ResData
    {
        public string success { get; set; }
        public ResMessage message { get; set; }
    }

    public class ResMessage
    {
        public string cerpath { get; set; }
    }

    /// <summary>
    /// A file part of a multipart/form-data post.
    /// </summary>
    public class FileParameter
    {
        public byte[] File { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }

        public FileParameter(byte[] file, string filename)
        {
            File = file;
            FileName = filename;
        }
    }
}
