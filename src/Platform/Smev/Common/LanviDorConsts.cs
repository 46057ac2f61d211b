/*
 * Holds fixed lists of allowed code strings, each as a nested class whose constructor fills a
 * public Values list. A caller creates an instance and checks membership against Values. Each
 * instance builds its own list, so editing one instance's Values changes no other instance. Two of
 * the classes also expose string constants that reuse literals found in their lists, so code can
 * name a single value without building the list.
 */
namespace IS.Platform.Smev.Common
{
    public static class LanviDorConsts
    {
        /// <summary>
        /// Okato and Oktmo are const, so they can be used in switch cases and attributes without an
        /// instance, while Values needs one.
        /// </summary>
        public class TerritoryCodeModelKind
        {
            public const string Okato = "OKATO";

            public const string Oktmo = "OKTMO";

            /// <summary>
            /// Values is a public field rather than a property, and only the constructor assigns
            /// it, so a caller can replace or edit the list.
            /// </summary>
            public System.Collections.Generic.List<string> Values;

            public TerritoryCodeModelKind()
            {
                Values = new System.Collections.Generic.List<string>()
                { 
                    Okato, Oktmo
                };
            }
        }
        /// <summary>
        /// Codes are two-digit strings from "01" to "26" with a leading zero. List.Contains
        /// compares strings ordinally and case-sensitively, so "1" or " 01" would not match.
        /// </summary>
        public class PaymentDetailsStatus
        {
            public System.Collections.Generic.List<string> Values;

            public PaymentDetailsStatus()
            {
                Values = new System.Collections.Generic.List<string>()
                {
                    "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12", "13", "14", "15", "16", "17", "18", "19", "20", "21", "22", "23", "24", "25", "26"
                };
            }
        }

        public class PaymentDetailsVersion
        {
            public System.Collections.Generic.List<string> Values;

            public PaymentDetailsVersion()
            {
                Values = new System.Collections.Generic.List<string>()
                {
                    "106Н", "107Н"
                };
            }
        }

        public class GisGmpVersion
        {
            public System.Collections.Generic.List<string> Values;

            public GisGmpVersion()
            {
                Values = new System.Collections.Generic.List<string>()
                {
                    "115", "116"
                };
            }
        }

        public class PersonIdentifierKind
        {
            public System.Collections.Generic.List<string> Values;

            /// <summary>
            /// Only three of the four kinds have constants; "ForeignLegalPerson" appears only as a
            /// literal in Values.
            /// </summary>
            public const string Physical = "Individual";
            public const string IP = "IndividualEntrepreneur";
            public const string Juridical = "LegalPerson";

            public PersonIdentifierKind()
            {
                Values = new System.Collections.Generic.List<string>()
                {
                    Physical, IP, Juridical, "ForeignLegalPerson"
                };
            }
        }

        public class PersonIdentifierDocument
        {
            public System.Collections.Generic.List<string> Values;

            public PersonIdentifierDocument()
            {
                // Uses the same two-digit form as PaymentDetailsStatus, but the range stops at
                // "24".
                Values = new System.Collections.Generic.List<string>()
                {
                    "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12", "13", "14", "15", "16", "17", "18", "19", "20", "21", "22", "23", "24"
                };
            }
        }

        public class AddressFieldType
        {
            public System.Collections.Generic.List<string> Values;

            public AddressFieldType()
            {
                Values = new System.Collections.Generic.List<string>()
                {
                    "Zip", "Country", "Region", "State", "Town", "City", "Street", "House", "Building", "Flat"
                };
            }
        }

        public class ContactKind
        {
            public System.Collections.Generic.List<string> Values;

            /// <summary>
            /// Values contain spaces and mixed case, e.g. "Work phone", so they must match exactly,
            /// including letter case and the space.
            /// </summary>
            public ContactKind()
            {
                Values = new System.Collections.Generic.List<string>()
                {
                    "Internal number", "Work phone", "Mobile phone", "Home phone", "Pager", "Fax", "Mail", "ICQ", "Web site"
                };
            }
        }

        public class AccountTypeSort
        {
            public System.Collections.Generic.List<string> Values;

            public AccountTypeSort()
            {
                Values = new System.Collections.Generic.List<string>()
                {
                    "Unknown", "Profitable", "Expense", "ExpenseAndProfitable"
                };
            }
        }

        public class BankTypeChoice
        {
            public System.Collections.Generic.List<string> Values;

            public BankTypeChoice()
            {
                Values = new System.Collections.Generic.List<string>()
                {
                    "BIK", "SWIFT"
                };
            }
        }
    }
}
