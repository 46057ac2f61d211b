/*
 * Tests the LanviDorDataContract model classes: that charges and organisations survive a
 * DataContractSerializer round trip, and that property setters reject or normalise values.
 * RoundTrip writes a value and reads it back as the declared type T. PayerIdentifier coming back
 * as the same subclass therefore shows the serializer knows the derived identifier types. The
 * setter tests fix the exception types: ArgumentOutOfRangeException for wrong length or unlisted
 * values, ArgumentNullException for empty or blank required values, and FormatException for
 * unparsable ones, with ParamName naming the property.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Xunit;
using static IS.Platform.Smev.Common.LanviDorDataContract;

namespace IS.Platform.Smev.Common.Tests
{
    public class LanviDorDataContractTests
    {
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewinds the stream before reading; otherwise ReadObject would start at the end
                // of what was just written.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Sets Kind and Version on the given payer, so each identifier subclass is checked with
        /// the same values. PaymentDetails gets empty strings and a null that the round-trip test
        /// expects to read back as defaults.
        /// </summary>
        private static ChargeModel Charge(PersonIdentifier payer)
        {
            payer.Kind = LanviDorConsts.PersonIdentifierKind.Physical;
            payer.Version = "116";
            return new ChargeModel
            {
                Kbk = "18811601123010001140",
                TotalAmount = "1500.50",
                BillFor = "Штраф",
                TerritoryCode = new TerritoryCodeModel { Kind = LanviDorConsts.TerritoryCodeModelKind.Oktmo, Number = "08701000" },
                PaymentDetails = new PaymentDetails { Status = "01", PaymentType = "", Purpose = null, TaxPeriod = "", TaxDocNumber = "12", TaxDocDate = "0", Version = "" },
                PayerIdentifier = payer
            };
        }

        [Fact]
        public void Charge_RoundTripsThroughDataContractSerializer()
        {
            var copy = RoundTrip(Charge(new PhysicalPersonIdentifier { Document = "01", Number = "0801123456" }));

            Assert.Equal("18811601123010001140", copy.Kbk);
            Assert.Equal("1500.50", copy.TotalAmount);
            Assert.Equal("08701000", copy.TerritoryCode.Number);
            // A Kind set from LanviDorConsts.TerritoryCodeModelKind.Oktmo reads back as the string
            // "OKTMO".
            Assert.Equal("OKTMO", copy.TerritoryCode.Kind);
            // Empty PaymentType and TaxPeriod come back as "0", and an empty Version comes back as
            // "107Н".
            Assert.Equal("0", copy.PaymentDetails.PaymentType);
            Assert.Equal("0", copy.PaymentDetails.TaxPeriod);
            Assert.Equal("107Н", copy.PaymentDetails.Version);
            var payer = Assert.IsType<PhysicalPersonIdentifier>(copy.PayerIdentifier);
            Assert.Equal("0801123456", payer.Number);
            Assert.Equal("116", payer.Version);

            // The juridical identifier carries a 10-digit Inn and the entrepreneur a 12-digit one;
            // the entrepreneur setter rejects 10 digits.
            Assert.Equal("7701234567", Assert.IsType<JuridicalPersonIdentifier>(
                RoundTrip(Charge(new JuridicalPersonIdentifier { Inn = "7701234567", Kpp = "770101001" })).PayerIdentifier).Inn);
            Assert.Equal("770123456789", Assert.IsType<IndividualEntrepreneurPersonIdentifier>(
                RoundTrip(Charge(new IndividualEntrepreneurPersonIdentifier { Inn = "770123456789" })).PayerIdentifier).Inn);
        }

        [Fact]
        public void Organization_RoundTripsAddressesContactsAndAccounts()
        {
            var copy = RoundTrip(new OrganizationType
            {
                Name = "ООО Ромашка",
                Inn = "7701234567",
                Kpp = "770101001",
                Addresses = new[] { new AddressType { AddressKind = "0", View = "г. Москва, ул. Тверская, 1" } },
                Contacts = new[] { new ContactType { Kind = "Work phone", Value = "+7 495 123-45-67" } },
                Account = new[] { new AccountType { AccountNumber = "40101810045250010041", NameNesting = "Доходы", Sort = "Profitable" } }
            });

            Assert.Equal("г. Москва, ул. Тверская, 1", copy.Addresses[0].View);
            Assert.Equal("+7 495 123-45-67", copy.Contacts[0].Value);
            Assert.Equal("40101810045250010041", copy.Account[0].AccountNumber);
        }

        [Fact]
        public void Setters_RejectWrongLengthMissingAndUnlistedValues()
        {
            var charge = new ChargeModel();
            // "123" is shorter than the 20 characters of a valid Kbk, while a blank value counts
            // as missing and gives ArgumentNullException.
            Assert.Equal("Kbk", Assert.Throws<ArgumentOutOfRangeException>(() => charge.Kbk = "123").ParamName);
            Assert.Equal("Kbk", Assert.Throws<ArgumentNullException>(() => charge.Kbk = " ").ParamName);
            // ApplicationId is optional: null is accepted, but 256 characters are too long.
            Assert.Throws<ArgumentOutOfRangeException>(() => charge.ApplicationId = new string('1', 256));
            charge.ApplicationId = null;

            Assert.Throws<ArgumentOutOfRangeException>(() => new TerritoryCodeModel().Kind = "OKPO");
            // An 8-digit Number such as "08701000" is accepted, while 7 digits are rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => new TerritoryCodeModel().Number = "1234567");
            // Status must be two characters such as "01"; the one-character "1" is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => new PaymentDetails().Status = "1");
            Assert.Throws<ArgumentNullException>(() => new PersonIdentifier().Kind = "");
            Assert.Throws<ArgumentOutOfRangeException>(() => new PersonIdentifier().Kind = "Company");
            Assert.Throws<ArgumentOutOfRangeException>(() => new PhysicalPersonIdentifier().Document = "99");
            Assert.Throws<ArgumentOutOfRangeException>(() => new IndividualEntrepreneurPersonIdentifier().Inn = "7701234567");
        }

        [Fact]
        public void Setters_CheckAmountsAndDefaultsToZero()
        {
            var charge = new ChargeModel();
            // TotalAmount must be positive and written with a decimal point, so "0.00" and "12,5"
            // both fail. AmountToPay in QuittanceStatus accepts zero.
            Assert.Throws<ArgumentOutOfRangeException>(() => charge.TotalAmount = "0.00");
            Assert.Throws<ArgumentNullException>(() => charge.TotalAmount = null);
            Assert.Throws<FormatException>(() => charge.TotalAmount = "12,5");
            new QuittanceStatus().AmountToPay = "0.00";
            Assert.Throws<ArgumentOutOfRangeException>(() => new QuittanceStatus().QuittanceWithPaymentStatus = 3);

            // Blank or null TaxDocDate and TaxDocNumber read back as "0".
            var details = new PaymentDetails { TaxDocDate = " ", TaxDocNumber = null };
            Assert.Equal("0", details.TaxDocDate);
            Assert.Equal("0", details.TaxDocNumber);
            // An empty PaymentType becomes "0", but "1" is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => details.PaymentType = "1");
            // "2024-01-01" cannot be parsed as a date, while "01.02.2024" is kept as given.
            Assert.Throws<FormatException>(() => details.TaxDocDate = "2024-01-01");
            details.TaxDocDate = "01.02.2024";
            Assert.Equal("01.02.2024", details.TaxDocDate);
        }

        [Fact]
        public void Setters_NameTheFailedProperty()
        {
            // ParamName is either the bare property name or Class.Property, and "108Н" is not an
            // accepted Version.
            Assert.Equal("Version", Assert.Throws<ArgumentOutOfRangeException>(() => new PaymentDetails().Version = "108Н").ParamName);
            Assert.Equal("AddressType.View", Assert.Throws<ArgumentNullException>(() => new AddressType().View = "").ParamName);
            Assert.Equal("PersonalAccount.Number", Assert.Throws<ArgumentNullException>(() => new PersonalAccount().Number = null).ParamName);
        }
    }
}
