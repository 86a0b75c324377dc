// Stand-in for the certificate authority's web service, for local runs and tests.
// In-memory state (seeded from seed.json beside the exe) and the reports.jsonl log.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace CaService
{
    internal sealed class Officer
    {
        public string Id { get; set; }

        public string Password { get; set; }

        public string LoginId { get; set; }
    }

    /// <summary>
    /// One application. Fields holds the seed values by their JSON names, plus validity_year.
    /// </summary>
    internal sealed class Applicant
    {
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        /// <summary>The password for the encryption PFX, set by setp12password.</summary>
        public string PfxPassword { get; set; }

        /// <summary>The year sent with that password.</summary>
        public string PfxYear { get; set; }

        public string this[string name]
        {
            get
            {
                string value;
                return Fields.TryGetValue(name, out value) ? value : "";
            }
            set
            {
                Fields[name] = value;
            }
        }

        public string[] Years
        {
            get
            {
                return this["years"].Split(',').Select(y => y.Trim()).Where(y => y.Length > 0).ToArray();
            }
        }

        /// <summary>
        /// The validity in years: the requested year when it is one of the allowed years, else the
        /// saved validity_year, else the first allowed year, else 1.
        /// </summary>
        public int ValidityYears(string requested)
        {
            string[] years = Years;
            string chosen = years.Contains(requested) ? requested
                : this["validity_year"].Length > 0 ? this["validity_year"]
                : years.FirstOrDefault() ?? "1";
            int value;
            return int.TryParse(chosen, out value) && value >= 1 && value <= 2 ? value : 1;
        }
    }

    internal sealed class Store
    {
        private static readonly string[] ApplicantFields =
        {
            "application_id", "challenge_code", "name", "email", "title", "serialNumber", "countryName",
            "telephoneNumber", "stateOrProvinceName", "postalCode", "organizationName",
            "organizationalUnitName", "organisationidentifier", "cert_class", "user_type", "usage_type",
            "cert_type", "years", "registration_date", "dsc_download_status", "p12_download_status",
            "reissuance_status", "loginid", "validity_year",
        };

        private readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private readonly string reportsPath;

        private Store(string reportsPath)
        {
            this.reportsPath = reportsPath;
        }

        public string CurrentVersion { get; private set; }

        public List<Officer> Officers { get; } = new List<Officer>();

        public List<Applicant> Applicants { get; } = new List<Applicant>();

        public static Store Load(string seedPath, string reportsPath)
        {
            Store store = new Store(reportsPath);
            var seed = (Dictionary<string, object>)store.json.DeserializeObject(File.ReadAllText(seedPath));
            store.CurrentVersion = Convert.ToString(seed["current_version"]);
            foreach (Dictionary<string, object> item in (object[])seed["officers"])
            {
                store.Officers.Add(new Officer
                {
                    Id = Text(item, "id"),
                    Password = Text(item, "password"),
                    LoginId = Text(item, "loginid"),
                });
            }
            foreach (Dictionary<string, object> item in (object[])seed["applicants"])
            {
                Applicant applicant = new Applicant();
                foreach (string name in ApplicantFields)
                {
                    applicant[name] = Text(item, name);
                }
                store.Applicants.Add(applicant);
            }
            return store;
        }

        private static string Text(Dictionary<string, object> item, string name)
        {
            object value;
            return item.TryGetValue(name, out value) && value != null ? Convert.ToString(value) : "";
        }

        public Applicant Find(string applicationId)
        {
            return Applicants.FirstOrDefault(a => applicationId.Length > 0 && a["application_id"] == applicationId);
        }

        /// <summary>
        /// The application when the id is known and the challenge code matches it, else null.
        /// </summary>
        public Applicant Find(string applicationId, string challengeCode)
        {
            Applicant applicant = Find(applicationId);
            return applicant != null && applicant["challenge_code"] == challengeCode ? applicant : null;
        }

        /// <summary>
        /// Appends one JSON line: the endpoint name, then the body fields as sent.
        /// </summary>
        public void Record(string endpoint, Dictionary<string, object> body)
        {
            var line = new Dictionary<string, object> { { "endpoint", endpoint } };
            foreach (KeyValuePair<string, object> field in body)
            {
                if (field.Key != "endpoint")
                {
                    line[field.Key] = field.Value;
                }
            }
            File.AppendAllText(reportsPath, json.Serialize(line) + "\n");
        }
    }
}
