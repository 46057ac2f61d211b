/*
 * Defines the serializable contracts for a charge: a shared charge base with amount, budget code,
 * territory and payment details, two charge variants that differ in how the payer is carried, and
 * nested organization, address, contact, account and bank records. Each validated property does
 * its checks inside the setter. An invalid value therefore throws ArgumentNullException,
 * ArgumentOutOfRangeException or FormatException at assignment, whether the assignment comes from
 * code or from the data contract serializer, and the backing field keeps its previous value.
 * Length limits go through ValidateHelper.ValidateStringField, decimal and date shapes through
 * ValidateFieldRegexp, and allowed codes through the Values of LanviDorConsts types. Several
 * setters replace blank input with a default before storing it.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace IS.Platform.Smev.Common
{
    /// <summary>
    /// Has no members of its own; it only scopes the nested contract types, which are referred to
    /// as LanviDorDataContract.ChargeModel, LanviDorDataContract.Charge and so on.
    /// </summary>
    public class LanviDorDataContract
    {
        /// <summary>
        /// Fields shared by both charge variants. Members marked EmitDefaultValue = false are left
        /// out of serialized output while they are null.
        /// </summary>
        [DataContract]
        public class ChargeModelBase
        {
            private string _applicationId;
            private string _kbk;
            private string _totalAmount;
            private string _billFor;

            /// <summary>
            /// УИН
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public string ApplicationId
            {
                get { return _applicationId; }
                set
                {
                    // Optional, up to 255 characters: null or blank passes unchecked and is stored
                    // as given, while a 256-character value throws ArgumentOutOfRangeException.
                    // The zero minimum switches off the lower bound in ValidateStringField.
                    ValidateHelper.ValidateStringField(nameof(ApplicationId), value, 0, 255, false, false);
                    _applicationId = value;
                }
            }

            /// <summary>
            /// КБК
            /// </summary>
            [DataMember]
            public string Kbk
            {
                get { return _kbk; }
                set
                {
                    // Mandatory and fixed-length. ValidateStringField compares the length with
                    // maxLength only, so the code must be exactly 20 characters and the 0 minimum
                    // plays no part. A 19-character code throws ArgumentOutOfRangeException and a
                    // blank one throws ArgumentNullException.
                    ValidateHelper.ValidateStringField(nameof(Kbk), value, 0, 20, true, true);
                    _kbk = value;
                }
            }

            /// <summary>
            /// Код ОКТМО
            /// </summary>
            [DataMember]
            public TerritoryCodeModel TerritoryCode { get; set; }

            /// <summary>
            /// Данные для оплаты
            /// </summary>
            [DataMember]
            public PaymentDetails PaymentDetails { get; set; }

            /// <summary>
            /// Сумма к уплате
            /// </summary>
            [DataMember]
            public string TotalAmount
            {
                get { return _totalAmount; }
                set
                {
                    // Three checks run in order: mandatory length of 1 to 18, then the pattern
                    // test, which needs a literal dot, then a positive value. "150.75" passes all
                    // three. "150" and "150,75" fail the pattern with FormatException, and "0.00"
                    // parses to zero and throws ArgumentOutOfRangeException.
                    ValidateHelper.ValidateStringField(nameof(TotalAmount), value, 1, 18, true, false);
                    ValidateHelper.ValidateFieldRegexp(nameof(TotalAmount), value);
                    // Parsing uses the en-US number format, so the dot is read as the decimal
                    // separator whatever the current culture is. Text that contains a dot but is
                    // not a number, such as "a.1", throws FormatException from decimal.Parse. The
                    // original string is what gets stored, not the parsed decimal.
                    if (decimal.Parse(value, new CultureInfo("en-Us").NumberFormat) <= decimal.Zero)
                        throw new ArgumentOutOfRangeException(nameof(TotalAmount),
                            "Значение свойства TotalAmount должно быть больше нуля");
                    _totalAmount = value;
                }
            }

            /// <summary>
            /// Назначение платежа
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public string BillFor
            {
                get { return _billFor; }
                set
                {
                    // Optional, at most 202 characters; blank input is stored unchanged.
                    ValidateHelper.ValidateStringField(nameof(BillFor), value, 0, 202, false, false);
                    _billFor = value;
                }
            }

            /// <summary>
            /// Ссылка для уплаты данного начисления
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public Uri Url { get; set; }

            /// <summary>
            /// Дополнительная информация, предоставляемая по запросу
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public AdditionalData[] AdditionalData { get; set; }

        }

        /// <summary>
        /// Charge variant whose payer is a PersonIdentifier object. The KnownType attributes let
        /// the data contract serializer write and read the three derived identifier classes through
        /// this base-typed member; a derived class not listed there cannot be serialized through
        /// it. ValidUntil is a nullable DateTime that is left out when null, whereas
        /// Charge.ValidUntil is an unchecked string.
        /// </summary>
        [DataContract]
        [KnownType(typeof(PhysicalPersonIdentifier))]
        [KnownType(typeof(JuridicalPersonIdentifier))]
        [KnownType(typeof(IndividualEntrepreneurPersonIdentifier))]
        public class ChargeModel : ChargeModelBase
        {
            /// <summary>
            /// Информация о плательщике
            /// </summary>
            [DataMember(Name = "PayerIdentifier", EmitDefaultValue = false)]
            public PersonIdentifier PayerIdentifier { get; set; }

            /// <summary>
            /// Срок действия начисления
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public DateTime? ValidUntil { get; set; }
        }

        /// <summary>
        /// Territory code pair. Kind is restricted to a constant list and Number to 8 to 11
        /// characters, and each setter throws independently of the other.
        /// </summary>
        [DataContract]
        public class TerritoryCodeModel
        {
            private string _kind;
            private string _number;

            /// <summary>
            /// Вид кода
            /// </summary>
            [DataMember]
            public string Kind
            {
                get { return _kind; }
                set
                {
                    // The allowed codes come from the Values of a
                    // LanviDorConsts.TerritoryCodeModelKind instance created on each assignment. A
                    // value outside that set throws and the previous Kind is kept. No length check
                    // runs before the lookup.
                    if (new LanviDorConsts.TerritoryCodeModelKind().Values.Contains(value))
                    {
                        _kind = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException(nameof(Kind),
                        "Значение свойства TerritoryModel.Kind не входит в список допустимых значений");

                }
            }

            /// <summary>
            /// Код по ОКТМО
            /// </summary>
            [DataMember]
            public string Number
            {
                get { return _number; }
                set
                {
                    // Mandatory, 8 to 11 characters. Both bounds are nonzero, so the range check
                    // applies and a 7-character code throws ArgumentOutOfRangeException.
                    ValidateHelper.ValidateStringField(nameof(Number), value, 8, 11, true, false);
                    _number = value;
                }
            }
        }

        /// <summary>
        /// Payment attribute block. Several setters turn blank input into "0" before storing it, so
        /// after assignment those fields hold "0" rather than null or whitespace.
        /// </summary>
        [DataContract]
        public class PaymentDetails
        {
            private string _status;
            private string _paymentType;
            private string _purpose;
            private string _taxPeriod;
            private string _taxDocNumber;
            private string _taxDocDate;
            private string _version;

            /// <summary>
            /// Статус лица, подавшего распоряжение о совершении платежа
            /// Для таможенных, федеральных и муниципальных платежей возможно передавать значение "0".
            /// </summary>
            [DataMember]
            public string Status
            {
                get { return _status; }
                set
                {
                    // Accepted only when listed in LanviDorConsts.PaymentDetailsStatus. Unlike the
                    // neighbouring fields, there is no blank default here.
                    if (new LanviDorConsts.PaymentDetailsStatus().Values.Contains(value))
                    {
                        _status = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException(nameof(Status),
                        "Значение свойства PaymentDetails.Status не входит в список допустимых значений");
                }
            }

            /// <summary>
            /// Код вида платежа
            /// BЗначение по умолчанию – "0".
            /// </summary>
            [DataMember]
            public string PaymentType
            {
                get { return _paymentType; }
                set
                {
                    // Blank input defaults to "0" and any other value throws, so "0" is the only
                    // value this property can hold after a set; for example, "1" throws
                    // ArgumentOutOfRangeException.
                    if (string.IsNullOrWhiteSpace(value))
                        value = "0";

                    if (value != "0")
                        throw new ArgumentOutOfRangeException(nameof(PaymentType),
                            "Значение свойства PaymentType должно быть равным \"0\"");
                    _paymentType = value;
                }
            }

            /// <summary>
            /// Назначение платежа
            /// Для таможенных, федеральных и муниципальных платежей возможно передавать значение "0".
            /// </summary>
            [DataMember]
            public string Purpose
            {
                get { return _purpose; }
                set
                {
                    // Same rule as PaymentType: null or whitespace becomes "0", and anything other
                    // than "0" is rejected.
                    if (string.IsNullOrWhiteSpace(value))
                        value = "0";
                    
                    if (value != "0")
                        throw new ArgumentOutOfRangeException(nameof(Purpose),
                            "Значение свойства Purpose должно быть равным \"0\"");
                    _purpose = value;
                }
            }

            /// <summary>
            /// Налоговый период
            /// Для таможенных, федеральных и муниципальных платежей возможно передавать значение "0".
            /// </summary>
            [DataMember]
            public string TaxPeriod
            {
                get { return _taxPeriod; }
                set
                {
                    // Length is checked first on the raw input. The field is optional, so null
                    // passes that check, and the blank default to "0" is applied afterwards. An
                    // 11-character value throws before any defaulting.
                    ValidateHelper.ValidateStringField(nameof(TaxPeriod), value, 1, 10, false, false);
                    if (string.IsNullOrWhiteSpace(value))
                        value = "0";
                    _taxPeriod = value;
                }
            }

            /// <summary>
            /// Номер налогового документа
            /// Для таможенных, федеральных и муниципальных платежей возможно передавать значение "0".
            /// </summary>
            [DataMember]
            public string TaxDocNumber
            {
                get { return _taxDocNumber; }
                set
                {
                    // Optional, up to 20 characters, with blank input stored as "0"; non-blank
                    // text is kept as given without further format checks.
                    ValidateHelper.ValidateStringField(nameof(TaxDocNumber), value, 1, 20, false, false);
                    if (string.IsNullOrWhiteSpace(value))
                        value = "0";
                    _taxDocNumber = value;
                }
            }

            /// <summary>
            /// Дата налогового документа
            /// Для таможенных, федеральных и муниципальных платежей возможно передавать значение "0".
            /// </summary>
            [DataMember]
            public string TaxDocDate
            {
                get { return _taxDocDate; }
                set
                {
                    ValidateHelper.ValidateStringField(nameof(TaxDocDate), value, 1, 10, false, false);
                    // Blank input and "0" both end up as "0" and skip the pattern. Any other value
                    // must contain two digits, a dot, two digits, a dot and four digits, a
                    // 10-character shape that fits the length limit checked above. For example,
                    // "1.2.3" throws FormatException.
                    if (string.IsNullOrWhiteSpace(value) || value == "0")
                        value = "0";
                    else
                        ValidateHelper.ValidateFieldRegexp(nameof(TaxDocDate), value, "[0-9]{2}\\.[0-9]{2}\\.[0-9]{4}");

                    _taxDocDate = value;
                }
            }

            /// <summary>
            /// Версия приказа, утверждающего стандарт ГИС ГМП
            /// </summary>
            [DataMember]
            public string Version
            {
                get { return _version; }
                set
                {
                    ValidateHelper.ValidateStringField(nameof(Version), value, 0, 255, false, false);
                    // Blank input becomes the default "107Н" before the membership test. That
                    // default is therefore checked against LanviDorConsts.PaymentDetailsVersion
                    // like any other value, and must be listed there for blank input to succeed.
                    if(string.IsNullOrWhiteSpace(value))
                        value = "107Н";
                    if (new LanviDorConsts.PaymentDetailsVersion().Values.Contains(value))
                    {
                        _version = value;
                        return;
                    }

                    throw new ArgumentOutOfRangeException(nameof(Version),
                        "Значение свойства PaymentDetails.Version не входит в список допустимых значений");
                }

            }
        }

        /// <summary>
        /// Common base for the three payer identifier classes. Both of its setters require a value,
        /// so assigning null throws, while an instance on which Kind or Version was never assigned
        /// keeps null there.
        /// </summary>
        [DataContract]
        public class PersonIdentifier
        {
            private string _kind;
            private string _version;

            /// <summary>
            /// Тип плательщика
            /// </summary>
            [DataMember]
            public string Kind
            {
                get { return _kind; }
                set
                {
                    // Mandatory and at most 255 characters before the list check, so null or blank
                    // throws ArgumentNullException instead of reaching the
                    // LanviDorConsts.PersonIdentifierKind lookup.
                    ValidateHelper.ValidateStringField(nameof(Kind), value, 1, 255, true, false);

                    if (new LanviDorConsts.PersonIdentifierKind().Values.Contains(value))
                    {
                        _kind = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException(nameof(Kind),
                        "Значение свойства PersonIdentifier.Kind не входит в список допустимых значений");

                }
            }

            /// <summary>
            /// Версия нормативного документа ГИС ГМП
            /// </summary>
            [DataMember]
            public string Version
            {
                get { return _version; }
                set
                {
                    ValidateHelper.ValidateStringField(nameof(Version), value, 1, 255, true, false);
                    // Checked against LanviDorConsts.GisGmpVersion, a different list from the one
                    // PaymentDetails.Version uses. There is no default for blank input: a blank
                    // version throws ArgumentNullException from the length check above.
                    if (new LanviDorConsts.GisGmpVersion().Values.Contains(value))
                    {
                        _version = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException(nameof(Version),
                        "Значение свойства PersonIdentifier.Version не входит в список допустимых значений");
                }
            }
        }

        /// <summary>
        /// Payer identifier for a physical person; the explicit contract name fixes the serialized
        /// type name as PhysicalPersonIdentifier.
        /// </summary>
        [DataContract(Name = "PhysicalPersonIdentifier")]
        public class PhysicalPersonIdentifier : PersonIdentifier
        {
            private string _document;
            private string _nationalClassificator;
            private string _number;

            /// <summary>
            /// Код документа, удостоверяющего личность
            /// </summary>
            [DataMember]
            public string Document
            {
                get { return _document; }
                set
                {
                    // Exactly two characters and mandatory, and the code must also be in
                    // LanviDorConsts.PersonIdentifierDocument; a code of valid length that is
                    // missing from that list still throws.
                    ValidateHelper.ValidateStringField(nameof(Document), value, 0, 2, true, true);
                    if (new LanviDorConsts.PersonIdentifierDocument().Values.Contains(value))
                    {
                        _document = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException(nameof(Document),
                        "Значение свойства PhysicalPersonIdentifier.Document не входит в список допустимых значений");

                }
            }

            /// <summary>
            /// Код страны по ОКСМ (всегда 643)
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public string NationalClassificator
            {
                get { return _nationalClassificator; }
                set
                {
                    // Optional; when given it must be 1 to 3 characters, and its content is not
                    // checked here.
                    ValidateHelper.ValidateStringField(nameof(NationalClassificator), value, 1, 3, false, false);
                    _nationalClassificator = value;
                }
            }

            /// <summary>
            /// Реквизит объекта права, выступающего плательщиком
            /// </summary>
            [DataMember]
            public string Number
            {
                get { return _number; }
                set
                {
                    // Required, 1 to 20 characters; the content is not checked against Document.
                    ValidateHelper.ValidateStringField(nameof(Number), value, 1, 20, true, false);
                    _number = value;
                }
            }
        }

        /// <summary>
        /// Payer identifier for a legal entity: an Inn of exactly 10 and a Kpp of exactly 9
        /// characters, both required, plus the Kind and Version checks inherited from
        /// PersonIdentifier.
        /// </summary>
        [DataContract(Name = "JuridicalPersonIdentifier")]
        public class JuridicalPersonIdentifier : PersonIdentifier
        {
            private string _inn;
            private string _kpp;

            /// <summary>
            /// ИНН
            /// </summary>
            [DataMember]
            public string Inn
            {
                get { return _inn; }
                set
                {
                    ValidateHelper.ValidateStringField(nameof(Inn), value, 0, 10, true, true);
                    _inn = value;
                }
            }

            /// <summary>
            /// КПП
            /// </summary>
            [DataMember]
            public string Kpp
            {
                get { return _kpp; }
                set
                {
                    ValidateHelper.ValidateStringField(nameof(Kpp), value, 0, 9, true, true);
                    _kpp = value;
                }
            }
        }

        [DataContract(Name = "IndividualEntrepreneurPersonIdentifier")]
        public class IndividualEntrepreneurPersonIdentifier : PersonIdentifier
        {
            private string _inn;

            /// <summary>
            /// ИНН
            /// </summary>
            [DataMember]
            public string Inn
            {
                get { return _inn; }
                set
                {
                    // Exactly 12 characters here, against 10 for JuridicalPersonIdentifier.Inn, so
                    // a 10-character value throws ArgumentOutOfRangeException.
                    ValidateHelper.ValidateStringField(nameof(Inn), value, 0, 12, true, true);
                    _inn = value;
                }
            }
        }

        [DataContract]
        public class AdditionalData
        {
            private string _name;


            [DataMember]
            public string Name
            {
                get { return _name; }
                set
                {
                    // The error names this field "AdditionalData.Name" rather than plain Name;
                    // required, 1 to 100 characters.
                    ValidateHelper.ValidateStringField("AdditionalData.Name", value, 1, 100, true, false);
                    _name = value;
                }
            }
        }

        /// <summary>
        /// Charge variant that adds an identifier, dates, a revocation flag, quittance status and
        /// supplier details. Unlike ChargeModel, it carries the payer as a plain string, and its
        /// BillDate and ValidUntil are strings with no checks in their setters.
        /// </summary>
        [DataContract]
        public class Charge : ChargeModelBase
        {
            private string _uniqueChargeIdentifier;
            private string _treasureBranch;
            private string _payerIdentifier;

            /// <summary>
            /// Уникальный идентификатор начисления
            /// </summary>
            [DataMember]
            public string UniqueChargeIdentifier
            {
                get { return _uniqueChargeIdentifier; }
                set
                {
                    // Required and 1 to 25 characters; a blank value throws ArgumentNullException.
                    ValidateHelper.ValidateStringField(nameof(UniqueChargeIdentifier), value, 1, 25, true, false);
                    _uniqueChargeIdentifier = value;
                }
            }

            /// <summary>
            /// Наименование Единого казначейского счета (ЕКС)
            /// </summary>
            [DataMember]
            public string TreasureBranch
            {
                get { return _treasureBranch; }
                set
                {
                    ValidateHelper.ValidateStringField(nameof(TreasureBranch), value, 1, 255, true, false);
                    _treasureBranch = value;
                }
            }

            /// <summary>
            /// Дата выставления начисления
            /// </summary>
            [DataMember]
            public string BillDate { get; set; }

            /// <summary>
            /// Дата действия начислениия
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public string ValidUntil { get; set; }

            /// <summary>
            /// Признак аннулирования начисления
            /// </summary>
            [DataMember]
            public bool IsRevoked { get; set; }

            /// <summary>
            /// Статус квитирования
            /// </summary>
            [DataMember]
            public QuittanceStatus QuittanceStatus { get; set; }

            /// <summary>
            /// Информация об организации - Поставщике
            /// </summary>
            [DataMember]
            public OrganizationType SupplierOrgInfo { get; set; }

            /// <summary>
            /// Информация о плательщике
            /// </summary>
            [DataMember(Name = "PayerIdentifier", EmitDefaultValue = false)]
            public string PayerIdentifier
            {
                get { return _payerIdentifier; }
                set
                {
                    // The value must be 12 to 25 characters.
                    ValidateHelper.ValidateStringField(nameof(PayerIdentifier), value, 12, 25, true, false);
                    _payerIdentifier = value;
                }
            }

        }

        /// <summary>
        /// Quittance state of a charge: two small status codes, each limited to 0 to 2, plus the
        /// amount still to pay as a dotted decimal string.
        /// </summary>
        [DataContract]
        public class QuittanceStatus
        {
            private byte _quittanceWithPaymentStatus;
            private int _quittanceWithIncomeStatus;
            private string _amountToPay;

            /// <summary>
            /// Признак совершения действия с начислением
            /// В зависимости от значения поля в запись с информацией вносятся данные о сумме, зачисленной в бюджет:
            ///     0 - действий с начислением не совершалось
            ///     1 - произведена оплата начисления безналичными денежными средствами
            ///     2 - начисление отменено
            /// Описание : В системе могут быть начисления без привязки к платежу - аннулированные начисления с признаком из времени начисления.
            /// Все эти начисления нужно передавать как квитанции с незавершенным действием в ГИС ГМП. Это нужно для того,
            /// чтобы в ГИС ГМП отображалась полная информация о состоянии расчетов пользователя в услуге.
            /// </summary>
            [DataMember]
            public byte QuittanceWithPaymentStatus
            {
                get { return _quittanceWithPaymentStatus; }
                set
                {
                    // Accepts 0, 1 or 2; for example, 3 throws ArgumentOutOfRangeException and the
                    // stored status is left unchanged.
                    if (value >= 0 && value <= 2)
                    {
                        _quittanceWithPaymentStatus = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException(nameof(QuittanceWithPaymentStatus),
                        "Некорректное значение свойства QuittanceWithPaymentStatus");
                }
            }

            /// <summary>
            ///  Признак совершения действия с выписанной квитанцией
            ///             0 - действий с выписанной квитанцией не совершалось
            ///             1 - осуществилено пополнение ЛС с помощью выписанной квитанции
            ///             2 - выписанная квитанция отменена
            /// </summary>
            [DataMember]
            public int QuittanceWithIncomeStatus
            {
                get { return _quittanceWithIncomeStatus; }
                set
                {
                    // Same 0 to 2 range as QuittanceWithPaymentStatus, but on an int, so negative
                    // values such as -1 are rejected by the lower bound as well.
                    if (value >= 0 && value <= 2)
                    {
                        _quittanceWithIncomeStatus = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException(nameof(QuittanceWithIncomeStatus),
                        "Некорректное значение свойства QuittanceWithIncomeStatus");
                }
            }

            /// <summary>
            /// Сумма к оплате
            /// </summary>
            [DataMember]
            public string AmountToPay
            {
                get { return _amountToPay; }
                set
                {
                    // Same length and pattern checks as TotalAmount, but with no parse and no
                    // positivity test, so "0.00" is accepted while "100" without a dot throws
                    // FormatException.
                    ValidateHelper.ValidateStringField(nameof(AmountToPay), value, 1, 18, true, false);
                    ValidateHelper.ValidateFieldRegexp(nameof(AmountToPay), value);
                    _amountToPay = value;

                }
            }

        }

        /// <summary>
        /// Organization block whose setters pass qualified names such as "OrganizationType.Inn" to
        /// ValidateHelper, so the exceptions identify the owning type. Name is required at 1 to
        /// 2000 characters, Inn and Kpp are required fixed-length fields of 10 and 9 characters,
        /// and Ogrn is optional at 1 to 100.
        /// </summary>
        [DataContract]
        public class OrganizationType
        {
            private string _name;
            private string _inn;
            private string _kpp;
            private string _ogrn;
            /// <summary>
            /// Полное наименование организации
            /// </summary>
            [DataMember]
            public string Name
            {
                get { return _name; }
                set
                {
                    ValidateHelper.ValidateStringField("OrganizationType.Name", value, 1, 2000, true, false);
                    _name = value;
                }
            }

            /// <summary>
            /// ИНН
            /// </summary>
            [DataMember]
            public string Inn
            {
                get { return _inn; }
                set
                {
                    ValidateHelper.ValidateStringField("OrganizationType.Inn", value, 0, 10, true, true);
                    _inn = value;
                }
            }

            /// <summary>
            /// КПП
            /// </summary>
            [DataMember]
            public string Kpp
            {
                get { return _kpp; }
                set
                {
                    ValidateHelper.ValidateStringField("OrganizationType.Kpp", value, 0, 9, true, true);
                    _kpp = value;
                }
            }

            /// <summary>
            /// ОГРН
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public string Ogrn
            {
                get { return _ogrn; }
                set
                {
                    ValidateHelper.ValidateStringField("OrganizationType.Ogrn", value, 1, 100, false, false);
                    _ogrn = value;
                }
            }

            /// <summary>
            /// Перечень адресов организации (математическая операция OR)
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public AddressType[] Addresses { get; set; }

            /// <summary>
            /// Перечень контактов организации (математическая операция OR)
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public ContactType[] Contacts { get; set; }

            /// <summary>
            /// Перечень счетов организации (математическая операция OR)
            /// </summary>
            [DataMember]
            public AccountType[] Account { get; set; }
        }

        /// <summary>
        /// Address of an organization or bank. AddressKind is the only member left out of
        /// serialized output when null, and AddressFields is not checked at all.
        /// </summary>
        [DataContract]
        public class AddressType
        {
            private string _addressKind;
            private string _view;
            private string _comment;

            /// <summary>
            /// Вид адреса
            /// 0 Юридический адрес (Изначально значение проставлено специалистом)
            /// 1 Фактический адрес (Изначально значение проставлено специалистом)
            /// 2 Почтовый (Присваивается при возвращении через веб-сервисы, изначально в это значение специалистом не вводятся)
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public string AddressKind
            {
                get { return _addressKind; }
                set
                {
                    // The length check is optional with a fixed length of 1, so null or blank
                    // passes it, but the comparison that follows then fails and throws. In effect
                    // only "0", "1" or "2" can be stored, and a value like "01" is stopped earlier
                    // by the fixed-length check.
                    ValidateHelper.ValidateStringField("AddressKind", value, 0, 1, false, true);
                    if (value == "0" || value == "1" || value == "2")
                    {
                        _addressKind = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException(nameof(AddressKind),
                        "Некорректное значение свойства AddressKind");
                }
            }

            /// <summary>
            /// Адрес в форматированном виде (с разделением адресных элементов запятыми)
            /// </summary>
            [DataMember]
            public string View
            {
                get { return _view; }
                set
                {
                    ValidateHelper.ValidateStringField("AddressType.View", value, 1, 255, true, false);
                    _view = value;
                }
            }

            /// <summary>
            /// Комментарий к адресу (наименование структуры)
            /// </summary>
            [DataMember]
            public string Comment
            {
                get { return _comment; }
                set
                {
                    // Optional, up to 2000 characters; null or blank text is stored unchanged and
                    // is still serialized, since EmitDefaultValue is not turned off here.
                    ValidateHelper.ValidateStringField("AddressType.Comment", value, 0, 2000, false, false);
                    _comment = value;
                }
            }

            /// <summary>
            /// Перечень полей адреса организации (математическая операция AND)
            /// </summary>
            [DataMember]
            public AddressFieldType[] AddressFields { get; set; }

        }

        [DataContract]
        public class AddressFieldType
        {
            private string _type;
            private string _value;

            /// <summary>
            /// Вид сведений об отдельном поле в адресе организации
            /// </summary>  
            [DataMember]
            public string Type
            {
                get { return _type; }
                set
                {
                    // Type must appear in LanviDorConsts.AddressFieldType, the constants class of
                    // that name, not the enclosing AddressFieldType contract.
                    if (new LanviDorConsts.AddressFieldType().Values.Contains(value))
                    {
                        _type = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException("AddressFieldType.Type",
                        "Значение свойства AddressFieldType.Type не входит в список допустимых значений");

                }
            }

            /// <summary>
            /// Значение вида сведений об отдельном поле в адресе организации
            /// </summary> 
            [DataMember]
            public string Value
            {
                get { return _value; }
                set
                {
                    ValidateHelper.ValidateStringField("AddressFieldType.Value", value, 1, 255, true, false);
                    _value = value;
                }
            }
        }

        [DataContract]
        public class ContactType
        {
            private string _kind;
            private string _value;
            private string _comment;

            /// <summary>
            /// Тип контактов организации
            /// </summary>
            [DataMember]
            public string Kind
            {
                get { return _kind; }
                set
                {
                    // Allowed kinds come from LanviDorConsts.ContactKind; nothing else is checked
                    // before the lookup.
                    if (new LanviDorConsts.ContactKind().Values.Contains(value))
                    {
                        _kind = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException("ContactType.Kind",
                        "Значение свойства ContactType.Kind не входит в список допустимых значений");

                }
            }

            /// <summary>
            /// Значение контакта
            /// </summary>
            [DataMember]
            public string Value
            {
                get { return _value; }
                set
                {
                    // Required, 1 to 100 characters, while Comment below is optional but may run
                    // to 2000.
                    ValidateHelper.ValidateStringField("ContactType.Value", value, 1, 100, true, false);
                    _value = value;
                }
            }

            /// <summary>
            /// Комментарий к контакту
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public string Comment
            {
                get { return _comment; }
                set
                {
                    ValidateHelper.ValidateStringField("ContactType.Comment", value, 1, 2000, false, false);
                    _comment = value;
                }
            }
        }

        [DataContract]
        public class AccountType
        {
            private string _kind;
            private string _accountNumber;
            private string _subAccountNumber;
            private string _nameNesting;
            private string _sort;

            /// <summary>
            /// Тип счета получателя
            /// 0 Счет информационный - для коммерческой тайны
            /// 1 Счет бюджетный
            /// 2 Счет поставщика
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public string Kind
            {
                get { return _kind; }
                set
                {
                    // Unlike AddressType.AddressKind, a null or blank Kind is accepted and stored
                    // as given; only non-blank values other than "0", "1" or "2" throw.
                    if (!string.IsNullOrWhiteSpace(value) && value != "0" && value != "1" && value != "2")
                        throw new ArgumentOutOfRangeException("AccountType.Kind",
                        "Некорректное значение свойства AccountType.Kind");
                    _kind = value;
                }
            }

            /// <summary>
            /// Номер счета получателя
            /// </summary>
            [DataMember]
            public string AccountNumber
            {
                get { return _accountNumber; }
                set
                {
                    // Required and exactly 20 characters; the minimum argument of 0 plays no part
                    // because the field is fixed-length.
                    ValidateHelper.ValidateStringField(nameof(AccountNumber), value, 0, 20, true, true);
                    _accountNumber = value;
                }
            }

            /// <summary>
            /// Номер лицевого счета юридического лица в Федеральном казначействе
            /// (11 знаков) или Федеральном фонде ОМС
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public string SubAccountNumber
            {
                get { return _subAccountNumber; }
                set
                {
                    // Optional, but when given it must be at most 20 characters (11 in the treasury).
                    ValidateHelper.ValidateStringField(nameof(SubAccountNumber), value, 0, 20, false, false);
                    _subAccountNumber = value;
                }
            }

            /// <summary>
            /// Банк получателя денежных средств
            /// </summary>
            [DataMember]
            public BankType Bank { get; set; }

            /// <summary>
            /// Номер лицевого счета организации в бюджетной системе
            /// </summary>
            [DataMember]
            public PersonalAccount PersonalAccount { get; set; }

            /// <summary>
            /// Наименование счета (для счета-назначения)
            /// </summary>
            [DataMember]
            public string NameNesting
            {
                get { return _nameNesting; }
                set
                {
                    ValidateHelper.ValidateStringField(nameof(NameNesting), value, 1, 255, true, false);
                    _nameNesting = value;
                }
            }

            /// <summary>
            /// Тип счета по балансам
            /// ACT - активный
            /// PASS - пассивный
            /// ACT_PASS - активно-пассивный
            /// </summary>
            [DataMember]
            public string Sort
            {
                get { return _sort; }
                set
                {
                    // Must be listed in LanviDorConsts.AccountTypeSort; blank input is not
                    // replaced by a default here.
                    if (new LanviDorConsts.AccountTypeSort().Values.Contains(value))
                    {
                        _sort = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException("AccountType.Sort", "Значение свойства AccountType.Sort не входит в список допустимых значений");
                }
            }
        }

        [DataContract]
        public class BankType
        {
            private string _name;
            private string _correspondentBankAccount;
            private string _bankChoice;

            /// <summary>
            /// Наименование банка
            /// </summary>
            [DataMember]
            public string Name
            {
                get { return _name; }
                set
                {
                    ValidateHelper.ValidateStringField("BankType.Name", value, 1, 100, true, false);
                    _name = value;
                }
            }

            /// <summary>
            /// Счет банка
            /// </summary>
            [DataMember]
            public string CorrespondentBankAccount
            {
                get { return _correspondentBankAccount; }
                set
                {
                    // Required and exactly 20 characters, the same shape AccountType.AccountNumber
                    // enforces.
                    ValidateHelper.ValidateStringField("BankType.CorrespondentBankAccount", value, 0, 20, true, true);
                    _correspondentBankAccount = value;
                }
            }

            /// <summary>
            /// Признак отсутствия данных по банку:
            /// 0 - отсутствует идентификационная информация;
            /// 1 - не указано основание применения
            /// </summary>
            [DataMember]
            public string BankChoice
            {
                get { return _bankChoice; }
                set
                {
                    // Must be listed in LanviDorConsts.BankTypeChoice; there is no length check
                    // and no default before the lookup.
                    if (new LanviDorConsts.BankTypeChoice().Values.Contains(value))
                    {
                        _bankChoice = value;
                        return;
                    }
                    throw new ArgumentOutOfRangeException("BankType.BankChoice", "Значение свойства BankType.BankChoice не входит в список допустимых значений");
                }
            }

            /// <summary>
            /// Адрес
            /// </summary>
            [DataMember]
            public AddressType Address { get; set; }

            /// <summary>
            /// Перечень контактов (математическая операция OR)
            /// </summary>
            [DataMember]
            public ContactType[] Contacts { get; set; }
        }

        /// <summary>
        /// Personal account block that can nest another PersonalAccount through InternalAccount, so
        /// the structure may be several levels deep. Each level applies the same required 1-to-255
        /// checks to Designation and Number.
        /// </summary>
        [DataContract]
        public class PersonalAccount
        {
            private string _designation;
            private string _number;

            /// <summary>
            /// Наименование бюджетной системы Российской Федерации, в которой ведется лицевой счет
            /// Может содержать следующие значения:
            ///        66000000 - Бюджет субъекта Российской Федерации
            ///        70000000 - Бюджет муниципального образования
            /// </summary>
            [DataMember]
            public string Designation
            {
                get { return _designation; }
                set
                {
                    // Required, 1 to 255 characters; the content is not checked against any list
                    // of designations.
                    ValidateHelper.ValidateStringField("PersonalAccount.Designation", value, 1, 255, true, false);
                    _designation = value;
                }

            }

            /// <summary>
            /// Номер лицевого счета организации в бюджетной системе
            /// </summary>
            [DataMember]
            public string Number
            {
                get { return _number; }
                set
                {
                    ValidateHelper.ValidateStringField("PersonalAccount.Number", value, 1, 255, true, false);
                    _number = value;
                }
            }

            /// <summary>
            /// Номер лицевого счета организации во внутренней структуре ГАИС или КАЗНА
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public PersonalAccount InternalAccount { get; set; }

        }

        /// <summary>
        /// Plain organization record with no setter checks; any string, null included, is stored.
        /// </summary>
        [DataContract]
        public class AuthOrganization
        {
            /// <summary>
            /// Идентификатор организации
            /// </summary> 
            [DataMember]
            public string Id { get; set; }

            /// <summary>
            /// Наименование организации
            /// </summary> 
            [DataMember]
            public string Name { get; set; }

            /// <summary>
            /// ИНН
            /// </summary> 
            [DataMember]
            public string Inn { get; set; }

            /// <summary>
            /// КПП
            /// </summary> 
            [DataMember]
            public string Kpp { get; set; }
        }

        /// <summary>
        /// Error payload whose string members have no checks.
        /// </summary>
        [DataContract]
        public class ApiException
        {
            /// <summary>
            /// Код ошибки
            /// </summary>
            [DataMember]
            public string Code { get; set; }

            /// <summary>
            /// Сообщение об ошибке в обработке запроса
            /// </summary>
            [DataMember]
            public string Message { get; set; }

            /// <summary>
            /// Дополнительная информация, помогающая до конечного пользователя услуги информацию об ошибке
            /// </summary>
            [DataMember]
            public string SupportingInfo { get; set; }
        }

    }
    /// <summary>
    /// Shared checks called from the setters above; each method returns normally when the value is
    /// acceptable and throws otherwise.
    /// </summary>
    public static class ValidateHelper
    {

        /// <summary>
        /// Checks run in this order: blank handling, fixed length, combined range, maximum, then
        /// minimum, and a zero bound turns its check off. With "abc", 1, 2, mandatory and not
        /// fixed, the range check fails. With "abc", 0, 2, the range check is skipped because
        /// minLength is 0, and the maximum check fails instead. With "abcd", 0, 4, fixed, the value
        /// passes by exact length. Whitespace-only text on an optional field returns at the first
        /// check.
        /// </summary>
        public static void ValidateStringField(string name, string value, uint minLength, uint maxLength,
            bool isMandatory, bool isFixedLength)
        {
            // Если поле не обязательное и при этом равно NULL, то можно не проверять остальные условия
            if (String.IsNullOrWhiteSpace(value) && !isMandatory)
                return;

            // Если поле обязательное, но при этом поле равно NULL
            if (String.IsNullOrWhiteSpace(value))
                throw new ArgumentNullException(name, $"Значение поля {name} не может быть равно null");

            // Если фиксированная длина
            if (value.Length != maxLength && isFixedLength)
                throw new ArgumentOutOfRangeException(name, $"Значение поля {name} должно состоять из {maxLength} символов");

            // Fixed-length values return here once the exact-length test has passed, so minLength
            // is never consulted for them.
            if (isFixedLength)
                return;

            // Если длины не совпадают и они должны быть в определенном диапазоне
            if (value.Length < minLength || value.Length > maxLength)
                if (maxLength != 0 && minLength != 0)
                    throw new ArgumentOutOfRangeException(name, $"Значение поля {name} должно состоять не менее чем из {minLength} и не более чем из {maxLength} символов");

            // Проверка MaxLength, если задано
            if (value.Length > maxLength && maxLength != 0)
                throw new ArgumentOutOfRangeException(name, $"Значение поля {name} должно содержать не более {maxLength} символов");

            // Проверка MinLength
            if (value.Length < minLength && minLength != 0)
                throw new ArgumentOutOfRangeException(name, $"Значение поля {name} должно содержать не менее {minLength} символов");

        }

        /// <summary>
        /// With both bounds at 0, every length check is off, so this overload only enforces that a
        /// mandatory value is not null or whitespace.
        /// </summary>
        public static void ValidateStringField(string name, string value, bool isMandatory)
        {
            ValidateStringField(name, value, 0, 0, isMandatory, false);
        }

        /// <summary>
        /// Regex.IsMatch searches the whole value for the pattern, and the digits in the default
        /// pattern are optional, so a value only needs to contain a dot: "12.5" matches and "125"
        /// throws FormatException. A null value makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        public static void ValidateFieldRegexp(string name, string value, string regex = "[0-9]*\\.[0-9]*")
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(value, regex))
                return;
            throw new FormatException($"Значение свойства {name} не соответсвует регулярному выражению {regex}");
        }
    }
}
