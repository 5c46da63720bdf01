/*
 * Describes, as nested types, the JSON that Json.NET reads into a Root. Root holds a data array of
 * Datum orders, and each order carries a Location, a Tracking audit block, Commodity lines, an
 * ElmisReport of counts and a DeliveryCycle. None of these types has a parameterless constructor
 * or setters, so Json.NET builds each one through its single constructor, matching JSON keys to
 * parameter names regardless of case. A key that is absent gets the parameter's type default
 * (null, 0 or false), except in Commodity, whose parameters ask for a populated default.
 * Properties cannot be reassigned after construction, though the List instances they hold can
 * still be changed.
 */
namespace SyncDhis2ElmisOrders.Classes
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;

    /// <summary>
    /// Holds only nested types and has no members of its own, so code reaches them as
    /// OrderFormat.Root, OrderFormat.Datum and so on.
    /// </summary>
    internal class OrderFormat

    {
        /// <summary>
        /// The place an order belongs to, as four strings fixed at construction; a missing key
        /// leaves its value null.
        /// </summary>
        public class Location
        {
            public Location(string id, string code, string name, string zone)
            {
                this.id = id;
                this.code = code;
                this.name = name;
                this.zone = zone;
            }

            public string id { get; }
            public string code { get; }
            public string name { get; }
            public string zone { get; }
        }

        /// <summary>
        /// Records who created the tracked record. It has the same shape as UpdatedBy but is a
        /// separate type, so the two cannot be swapped where a Tracking is built.
        /// </summary>
        public class CreatedBy
        {
            public CreatedBy(string id, string username, string displayName)
            {
                this.id = id;
                this.username = username;
                this.displayName = displayName;
            }

            public string id { get; }
            public string username { get; }
            public string displayName { get; }
        }

        /// <summary>
        /// Records who last changed the record; a missing updatedBy key leaves this whole object
        /// null in Tracking rather than giving an empty instance.
        /// </summary>
        public class UpdatedBy
        {
            public UpdatedBy(string id, string username, string displayName)
            {
                this.id = id;
                this.username = username;
                this.displayName = displayName;
            }

            public string id { get; }
            public string username { get; }
            public string displayName { get; }
        }

        /// <summary>
        /// The audit block of an order; created and updated stay strings, so this type does no date
        /// parsing or time-zone handling.
        /// </summary>
        public class Tracking
        {
            /// <summary>
            /// approval arrives as a List of object, so each element is whatever Json.NET makes of
            /// untyped JSON, such as a JObject for an object or a long for an integer. The same
            /// list instance is stored and exposed through IReadOnlyList, so a caller still holding
            /// the List can change it.
            /// </summary>
            public Tracking(string id, string created, string updated, List<object> approval,
                CreatedBy createdBy, UpdatedBy updatedBy)
            {
                this.id = id;
                this.created = created;
                this.updated = updated;
                this.approval = approval;
                this.createdBy = createdBy;
                this.updatedBy = updatedBy;
            }

            public string id { get; }
            public string created { get; }
            public string updated { get; }
            public IReadOnlyList<object> approval { get; }
            public CreatedBy createdBy { get; }
            public UpdatedBy updatedBy { get; }
        }
        /// <summary>
        /// One ordered commodity line. Balances and quantities are ints, while price, adjustedAmc
        /// and lossAdjustment are kept as text and monthsOfStock as object.
        /// </summary>
        public class Commodity
        {
            /// <summary>
            /// Each parameter pairs DefaultValue with DefaultValueHandling.Populate, so when
            /// Json.NET builds a Commodity from JSON that lacks a key, the attribute's value is
            /// passed in place of the type default. For example, a missing id arrives as FAKE DATA,
            /// a missing price as an empty string and a missing closingBalance as 0.
            /// </summary>
            public Commodity([DefaultValue("FAKE DATA"),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                string id,
                [DefaultValue(""),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                string ven,
                [DefaultValue(""),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                string code,
                [DefaultValue(""),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                bool free,
                [DefaultValue(""),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                string @event,
                [DefaultValue(""),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                string price,
                [DefaultValue(""),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                string package,
                [DefaultValue(""),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                string category,
                [DefaultValue(""),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                string commodity,
                [DefaultValue(""),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                string adjustedAmc,
                [DefaultValue(0),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                int consumption,
                [DefaultValue(0),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                int unitsPerPack,
                [DefaultValue(0),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                object monthsOfStock,
                [DefaultValue(0),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                int closingBalance,
                [DefaultValue(0),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                int daysOutOfStock,
                [DefaultValue(""),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                string lossAdjustment,
                [DefaultValue(0),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                int openingBalance,
                [DefaultValue(0),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                int maximumQuantity,
                [DefaultValue(0),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                int quantityRecieved,
                [DefaultValue(0),
                JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
                int quantityRequired)
            {
                this.id = id;
                this.ven = ven;
                this.code = code;
                this.free = free;
                // The @ prefix lets the reserved word serve as an identifier; the JSON key and the
                // serialized property name are plain event.
                this.@event = @event;
                this.price = price;
                this.package = package;
                this.category = category;
                this.commodity = commodity;
                this.adjustedAmc = adjustedAmc;
                this.consumption = consumption;
                this.unitsPerPack = unitsPerPack;
                // Because monthsOfStock is object, a numeric JSON value becomes a boxed long or
                // double and a text value becomes a string, so readers must check the runtime type
                // before using it.
                this.monthsOfStock = monthsOfStock;
                this.closingBalance = closingBalance;
                this.daysOutOfStock = daysOutOfStock;
                this.lossAdjustment = lossAdjustment;
                this.openingBalance = openingBalance;
                this.maximumQuantity = maximumQuantity;
                this.quantityRecieved = quantityRecieved;
                this.quantityRequired = quantityRequired;
            }

            /// <summary>
            /// Populate only fills keys that are absent, so an explicit JSON null for id or any
            /// other text field still arrives as null.
            /// </summary>
            public string id { get; }
            public string ven { get; }
            public string code { get; }
            public bool free { get; }
            public string @event { get; }
            public string price { get; }
            public string package { get; }
            public string category { get; }
            public string commodity { get; }
            public string adjustedAmc { get; }
            public int consumption { get; }
            public int unitsPerPack { get; }
            public object monthsOfStock { get; }
            public int closingBalance { get; }
            public int daysOutOfStock { get; }
            public string lossAdjustment { get; }
            public int openingBalance { get; }
            public int maximumQuantity { get; }
            public int quantityRecieved { get; }
            public int quantityRequired { get; }
        }
        /// <summary>
        /// Test-kit counts keyed by kit name and suffix. Every value is an int, so a missing key
        /// reads as 0, while a JSON null cannot be converted and makes deserialization fail.
        /// </summary>
        public class TestKits
        {
            public TestKits(
                Int32 statPakHIV12_hct,
                Int32 statPakHIV12_scm,
                Int32 determineHIV12_hct,
                Int32 determineHIV12_scm,
                Int32 sdBiolineHIV12_hct,
                Int32 sdBiolineHIV12_scm,
                Int32 statPakHIV12_pmtct,
                Int32 determineHIV12_pmtct,
                Int32 sdBiolineHIV12_pmtct,
                Int32 statPakHIV12_quality_control,
                Int32 determineHIV12_quality_control,
                Int32 sdBiolineHIV12_quality_control,
                Int32 statPakHIV12_clinical_diagnosis,
                Int32 determineHIV12_clinical_diagnosis,
                Int32 sdBiolineHIV12_clinical_diagnosis,
                Int32 sdBiolineHIVSyphilisDouHIV12_pmtct,
                Int32 hIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_hct,
                Int32 hIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_scm,
                Int32 hIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_pmtct,
                Int32 hIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_quality_control,
                Int32 hIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_clinical_diagnosis)
            {
                this.statPakHIV12_hct = statPakHIV12_hct;
                this.statPakHIV12_scm = statPakHIV12_scm;
                this.determineHIV12_hct = determineHIV12_hct;
                this.determineHIV12_scm = determineHIV12_scm;
                this.sdBiolineHIV12_hct = sdBiolineHIV12_hct;
                this.sdBiolineHIV12_scm = sdBiolineHIV12_scm;
                this.statPakHIV12_pmtct = statPakHIV12_pmtct;
                this.determineHIV12_pmtct = determineHIV12_pmtct;
                this.sdBiolineHIV12_pmtct = sdBiolineHIV12_pmtct;
                this.statPakHIV12_quality_control = statPakHIV12_quality_control;
                this.determineHIV12_quality_control = determineHIV12_quality_control;
                this.sdBiolineHIV12_quality_control = sdBiolineHIV12_quality_control;
                this.statPakHIV12_clinical_diagnosis = statPakHIV12_clinical_diagnosis;
                this.determineHIV12_clinical_diagnosis = determineHIV12_clinical_diagnosis;
                this.sdBiolineHIV12_clinical_diagnosis = sdBiolineHIV12_clinical_diagnosis;
                this.sdBiolineHIVSyphilisDouHIV12_pmtct = sdBiolineHIVSyphilisDouHIV12_pmtct;
                // These five properties start with a capital H while their parameters start with
                // h. Json.NET matches keys to parameters case-insensitively, so either spelling in
                // the JSON fills them, but serialization writes the capitalized property name.
                this.HIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_hct = hIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_hct;
                this.HIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_scm = hIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_scm;
                this.HIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_pmtct = hIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_pmtct;
                this.HIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_quality_control = hIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_quality_control;
                this.HIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_clinical_diagnosis = hIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_clinical_diagnosis;
            }

            public int statPakHIV12_hct { get; }
            public int statPakHIV12_scm { get; }
            public int determineHIV12_hct { get; }
            public int determineHIV12_scm { get; }
            public int sdBiolineHIV12_hct { get; }
            public int sdBiolineHIV12_scm { get; }
            public int statPakHIV12_pmtct { get; }
            public int determineHIV12_pmtct { get; }
            public int sdBiolineHIV12_pmtct { get; }
            public int statPakHIV12_quality_control { get; }
            public int determineHIV12_quality_control { get; }
            public int sdBiolineHIV12_quality_control { get; }
            public int statPakHIV12_clinical_diagnosis { get; }
            public int determineHIV12_clinical_diagnosis { get; }
            public int sdBiolineHIV12_clinical_diagnosis { get; }
            public int sdBiolineHIVSyphilisDouHIV12_pmtct { get; }
            public int HIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_hct { get; }
            public int HIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_scm { get; }
            public int HIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_pmtct { get; }
            public int HIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_quality_control { get; }
            public int HIV12SelfTestingHIV12RapidHIV12AntibodyTest25Tests_clinical_diagnosis { get; }
        }
        /// <summary>
        /// A regimen entry whose existing value is a plain int, while its two yr10_15 subgroups are
        /// separate objects with their own existing counts. A subgroup key absent from the JSON
        /// leaves that property null, so check it before reading its existing value.
        /// </summary>
        public class ABC3TCDTG
        {
            public ABC3TCDTG(
                Int32 existing,
                Yr1015LessThan30kg yr10_15_LessThan30kg,
                Yr1015GreatThan30kg yr10_15_GreatThan30kg)
            {
                this.existing = existing;
                this.yr10_15_LessThan30kg = yr10_15_LessThan30kg;
                this.yr10_15_GreatThan30kg = yr10_15_GreatThan30kg;
            }

            public int existing { get; }
            public Yr1015LessThan30kg yr10_15_LessThan30kg { get; }
            public Yr1015GreatThan30kg yr10_15_GreatThan30kg { get; }
        }
        /// <summary>
        /// A single-count wrapper. TDF3TCEFV, TDF3TCNVP, TDF3TCATVR, ABC3TCATVR, AZT3TCATVR,
        /// AZT3TCLPVR, TDF3TCLPVR and the four Yr classes share this shape, each holding one int
        /// existing that reads as 0 when the key is missing.
        /// </summary>
        public class TDF3TCDTG
        {
            public TDF3TCDTG(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        public class TDF3TCEFV
        {
            public TDF3TCEFV(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        public class TDF3TCNVP
        {
            public TDF3TCNVP(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        public class TDF3TCATVR
        {
            public TDF3TCATVR(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        /// <summary>
        /// Groups regimen entries, each as its own nested object, so a group absent from the JSON
        /// is null here rather than an object with zero counts. ABC3TCDTG is also used by
        /// PediatricFirstLinePatients, and TDF3TCATVR by AdultSecondLinePatients, so changing
        /// either type changes both groups.
        /// </summary>
        public class AdultArtEmtctPatients
        {
            /// <summary>
            /// Parameter names differ from property names only in case, such as aBC_3TC_DTG for
            /// ABC_3TC_DTG, which is enough for Json.NET's case-insensitive match.
            /// </summary>
            public AdultArtEmtctPatients(ABC3TCDTG aBC_3TC_DTG, TDF3TCDTG tDF_3TC_DTG, TDF3TCEFV tDF_3TC_EFV, TDF3TCNVP tDF_3TC_NVP, TDF3TCATVR tDF_3TC_ATV_r)
            {
                ABC_3TC_DTG = aBC_3TC_DTG;
                TDF_3TC_DTG = tDF_3TC_DTG;
                TDF_3TC_EFV = tDF_3TC_EFV;
                TDF_3TC_NVP = tDF_3TC_NVP;
                TDF_3TC_ATV_r = tDF_3TC_ATV_r;
            }

            public ABC3TCDTG ABC_3TC_DTG { get; }
            public TDF3TCDTG TDF_3TC_DTG { get; }
            public TDF3TCEFV TDF_3TC_EFV { get; }
            public TDF3TCNVP TDF_3TC_NVP { get; }
            public TDF3TCATVR TDF_3TC_ATV_r { get; }
        }
        public class ABC3TCATVR
        {
            public ABC3TCATVR(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        /// <summary>
        /// Unlike most regimen types here, this one carries subgroup objects yr0_3 and yr3_10
        /// alongside its own existing count; each is null when its key is absent.
        /// </summary>
        public class ABC3TCLPVR
        {
            public ABC3TCLPVR(Int32 existing, Yr03 yr0_3, Yr310 yr3_10)
            {
                this.existing = existing;
                this.yr0_3 = yr0_3;
                this.yr3_10 = yr3_10;
            }

            public int existing { get; }
            public Yr03 yr0_3 { get; }
            public Yr310 yr3_10 { get; }
        }
        public class AZT3TCATVR
        {
            public AZT3TCATVR(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        public class AZT3TCLPVR
        {
            public AZT3TCLPVR(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        public class TDF3TCLPVR
        {
            public TDF3TCLPVR(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        /// <summary>
        /// A second group of regimen entries. It reuses TDF3TCATVR from AdultArtEmtctPatients, and
        /// its ABC3TCLPVR is the same type PediatricFirstLinePatients uses, subgroups included.
        /// </summary>
        public class AdultSecondLinePatients
        {
            public AdultSecondLinePatients(ABC3TCATVR aBC_3TC_ATV_r, ABC3TCLPVR aBC_3TC_LPV_r, AZT3TCATVR aZT_3TC_ATV_r,
                AZT3TCLPVR aZT_3TC_LPV_r, TDF3TCATVR tDF_3TC_ATV_r, TDF3TCLPVR tDF_3TC_LPV_r)
            {
                ABC_3TC_ATV_r = aBC_3TC_ATV_r;
                ABC_3TC_LPV_r = aBC_3TC_LPV_r;
                AZT_3TC_ATV_r = aZT_3TC_ATV_r;
                AZT_3TC_LPV_r = aZT_3TC_LPV_r;
                TDF_3TC_ATV_r = tDF_3TC_ATV_r;
                TDF_3TC_LPV_r = tDF_3TC_LPV_r;
            }

            public ABC3TCATVR ABC_3TC_ATV_r { get; }
            public ABC3TCLPVR ABC_3TC_LPV_r { get; }
            public AZT3TCATVR AZT_3TC_ATV_r { get; }
            public AZT3TCLPVR AZT_3TC_LPV_r { get; }
            public TDF3TCATVR TDF_3TC_ATV_r { get; }
            public TDF3TCLPVR TDF_3TC_LPV_r { get; }
        }
        public class Yr1015LessThan30kg
        {
            public Yr1015LessThan30kg(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        public class Yr1015GreatThan30kg
        {
            public Yr1015GreatThan30kg(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        public class Yr03
        {
            public Yr03(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        public class Yr310
        {
            public Yr310(Int32 existing)
            {
                this.existing = existing;
            }

            public int existing { get; }
        }
        /// <summary>
        /// Holds two regimen entries whose types both carry subgroups: the yr10_15 ones under
        /// ABC_3TC_DTG, and yr0_3 and yr3_10 under ABC_3TC_LPV_r.
        /// </summary>
        public class PediatricFirstLinePatients
        {
            public PediatricFirstLinePatients(ABC3TCDTG aBC_3TC_DTG, ABC3TCLPVR aBC_3TC_LPV_r)
            {
                ABC_3TC_DTG = aBC_3TC_DTG;
                ABC_3TC_LPV_r = aBC_3TC_LPV_r;
            }

            public ABC3TCDTG ABC_3TC_DTG { get; }
            public ABC3TCLPVR ABC_3TC_LPV_r { get; }
        }
        /// <summary>
        /// adult is a string while children is an int, so the two cannot be added without first
        /// parsing adult; a children value that cannot be read as an integer makes deserialization
        /// fail.
        /// </summary>
        public class EsophagealCandidiasis
        {
            public EsophagealCandidiasis(String adult, Int32 children)
            {
                this.adult = adult;
                this.children = children;
            }

            public string adult { get; }
            public int children { get; }
        }
        /// <summary>
        /// A wrapper that nests EsophagealCandidiasis one level down, so the JSON needs an
        /// esophageal_candidiasis object inside this one.
        /// </summary>
        public class PatientsTreatedWithFluconazole
        {
            public PatientsTreatedWithFluconazole(EsophagealCandidiasis esophageal_candidiasis)
            {
                this.esophageal_candidiasis = esophageal_candidiasis;
            }

            public EsophagealCandidiasis esophageal_candidiasis { get; }
        }
        /// <summary>
        /// Both counts are ints; unlike in EsophagealCandidiasis, adult is numeric here too.
        /// </summary>
        public class Cotrimoxazole
        {
            public Cotrimoxazole(Int32 adult, Int32 children)
            {
                this.adult = adult;
                this.children = children;
            }

            public int adult { get; }
            public int children { get; }
        }
        /// <summary>
        /// Wraps a single Cotrimoxazole object under the key cotrimoxazole; it is null if that key
        /// is missing.
        /// </summary>
        public class PatientsOnCotrimoxazoleProphylaxis
        {
            public PatientsOnCotrimoxazoleProphylaxis(Cotrimoxazole cotrimoxazole)
            {
                this.cotrimoxazole = cotrimoxazole;
            }

            public Cotrimoxazole cotrimoxazole { get; }
        }
        /// <summary>
        /// Groups the report sections of one order. Any section missing from the JSON stays null,
        /// so code walking down to a count, for example through elmisReport.testKits, must test
        /// each level starting from Datum.elmisReport.
        /// </summary>
        public class ElmisReport
        {
            public ElmisReport(TestKits testKits,
                AdultArtEmtctPatients adultArtEmtctPatients,
                AdultSecondLinePatients adultSecondLinePatients,
                PediatricFirstLinePatients pediatricFirstLinePatients,
                PatientsTreatedWithFluconazole patientsTreatedWithFluconazole,
                PatientsOnCotrimoxazoleProphylaxis patientsOnCotrimoxazoleProphylaxis)
            {
                this.testKits = testKits;
                this.adultArtEmtctPatients = adultArtEmtctPatients;
                this.adultSecondLinePatients = adultSecondLinePatients;
                this.pediatricFirstLinePatients = pediatricFirstLinePatients;
                this.patientsTreatedWithFluconazole = patientsTreatedWithFluconazole;
                this.patientsOnCotrimoxazoleProphylaxis = patientsOnCotrimoxazoleProphylaxis;
            }

            public TestKits testKits { get; }
            public AdultArtEmtctPatients adultArtEmtctPatients { get; }
            public AdultSecondLinePatients adultSecondLinePatients { get; }
            public PediatricFirstLinePatients pediatricFirstLinePatients { get; }
            public PatientsTreatedWithFluconazole patientsTreatedWithFluconazole { get; }
            public PatientsOnCotrimoxazoleProphylaxis patientsOnCotrimoxazoleProphylaxis { get; }
        }
        /// <summary>
        /// The cycle an order falls in. Every field, deadline and startDate included, is kept as a
        /// string, so comparing dates means parsing them first.
        /// </summary>
        public class DeliveryCycle
        {
            public DeliveryCycle(string name, string period, string deadline, string frequency, string startDate)
            {
                this.name = name;
                this.period = period;
                this.deadline = deadline;
                this.frequency = frequency;
                this.startDate = startDate;
            }

            public string name { get; }
            public string period { get; }
            public string deadline { get; }
            public string frequency { get; }
            public string startDate { get; }
        }

        /// <summary>
        /// One order record: its identity, place, audit data, ordered commodities, report counts
        /// and delivery cycle. Every nested object is null when its key is absent, and emergency
        /// and orderDate stay strings with no conversion applied.
        /// </summary>
        public class Datum
        {
            /// <summary>
            /// Json.NET fills this constructor by name, so the twelve JSON keys may come in any
            /// order, and keys other than these are not stored.
            /// </summary>
            public Datum(string id, Location location, Tracking tracking, string emergency, string orderDate, string warehouse, string enrollment, List<Commodity> commodities, ElmisReport elmisReport, string commodityType, DeliveryCycle deliveryCycle, string trackedEntityInstance)
            {
                this.id = id;
                this.location = location;
                this.tracking = tracking;
                this.emergency = emergency;
                this.orderDate = orderDate;
                this.warehouse = warehouse;
                this.enrollment = enrollment;
                this.commodities = commodities;
                this.elmisReport = elmisReport;
                this.commodityType = commodityType;
                this.deliveryCycle = deliveryCycle;
                this.trackedEntityInstance = trackedEntityInstance;
            }

            public string id { get; }
            public Location location { get; }
            public Tracking tracking { get; }
            public string emergency { get; }
            public string orderDate { get; }
            public string warehouse { get; }
            public string enrollment { get; }
            /// <summary>
            /// When serializing, a null commodities list leaves the key out entirely instead of
            /// writing null, while an empty list is still written as [].
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<Commodity> commodities { get; }
            public ElmisReport elmisReport { get; }
            public string commodityType { get; }
            public DeliveryCycle deliveryCycle { get; }
            public string trackedEntityInstance { get; }
        }

        /// <summary>
        /// The top of the JSON tree: an object whose data array holds the orders. Deserialize into
        /// this type, not Datum, to read a whole response; a missing data key leaves data null
        /// rather than empty.
        /// </summary>
        public class Root
        {
            public Root(List<Datum> data)
            {
                this.data = data;
            }

            public List<Datum> data { get; }
        }
    }
}
