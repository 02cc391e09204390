/*
 * Defines plain data classes around TestPerson, a person with names, nullable birth and death
 * dates, derived age values and fixed-value getters. TestPerson also hands out several
 * collections: its own port operation list, a fresh string array, two non-comparable items, and a
 * string list mixing nulls, empty strings and unsorted values. PortOperation orders itself by
 * operation code, and AdditionalInfo holds mutable job data that can link to a further
 * AdditionalInfo. TestPerson's display text and ToString are built by passing templates and the
 * instance to FormatHelper.Format. Each instance keeps its own state and there is no required call
 * order.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Framework.UnitTest
{
    /// <summary>
    /// Ordering through IComparable looks only at the operation code; the verb and expected date
    /// play no part.
    /// </summary>
    public class PortOperation : IComparable
    {
        private string operationCode;
        private string operationVerb;
        private DateTime? expectedDate;

        /// <summary>
        /// The second argument is stored and exposed as OperationVerb.
        /// </summary>
        public PortOperation(string operationCode, string detailedOperationCode, DateTime? expectedDate = null)
        {
            this.operationCode = operationCode;
            this.operationVerb = detailedOperationCode;
            this.expectedDate = expectedDate;
        }

        public DateTime? ExpectedDate
        {
            get
            {
                return expectedDate;
            }
        }

        public string OperationCode
        {
            get
            {
                return operationCode;
            }
        }

        public string OperationVerb
        {
            get
            {
                return operationVerb;
            }
        }

        /// <summary>
        /// Returns only the code, so two operations with the same code but different verbs or dates
        /// print the same.
        /// </summary>
        public override string ToString()
        {
            return operationCode;
        }

        /// <summary>
        /// Any non-PortOperation argument, including null, compares as equal (0). Otherwise the
        /// codes are compared with string.CompareTo, so Bunkers sorts before Discharge, which sorts
        /// before Load. The code on this instance must be non-null or the call throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            PortOperation portOperation = obj as PortOperation;
            if (portOperation == null)
            {
                return 0;
            }
            else
            {
                return operationCode.CompareTo(portOperation.operationCode);
            }
        }
    }

    public class AdditionalInfo
    {
        private DateTime? dateStarted;
        private string jobTitle;
        private int daysHoliday;
        /// <summary>
        /// Null until assigned through AdditionalInfo2, which lets one instance chain to another.
        /// </summary>
        private AdditionalInfo additionalInfo;

        public AdditionalInfo(DateTime? dateStarted, string jobTitle, int daysHoliday)
        {
            this.dateStarted = dateStarted;
            this.jobTitle = jobTitle;
            this.daysHoliday = daysHoliday;
        }

        public DateTime? DateStarted
        {
            get
            {
                return dateStarted;
            }
            set
            {
                dateStarted = value;
            }
        }

        public string JobTitle
        {
            get
            {
                return jobTitle;
            }
            set
            {
                jobTitle = value;
            }
        }

        public int DaysHoliday
        {
            get
            {
                return daysHoliday;
            }
            set
            {
                daysHoliday = value;
            }
        }

        public AdditionalInfo AdditionalInfo2
        {
            get
            {
                return additionalInfo;
            }
            set
            {
                additionalInfo = value;
            }
        }
    }

    /// <summary>
    /// Does not implement IComparable, and ToString returns an empty string, so all instances print
    /// the same.
    /// </summary>
    public class NonComparableItem
    {
        public string AnyOldThing
        {
            get;
            set;
        }
        public override string ToString()
        {
            return string.Empty;
        }
    }

    public class TestPerson : IDisplayText
    {
        private string lastName;
        private string firstName;
        private string middleName;
        private bool isMarried;
        private DateTime? dateOfBirth;
        private DateTime? dateOfDeath;
        private AdditionalInfo additionalInfo;

        private List<TestPerson> friends;

        /// <summary>
        /// The field initializer runs for every constructor, so each TestPerson gets its own
        /// three-item list. The items are neither in code order nor in expected-date order.
        /// </summary>
        private List<PortOperation> portOperations = new List<PortOperation>(new PortOperation[]
            {
                new PortOperation("Load", "Loading", new DateTime(2011, 7, 10)),
                new PortOperation("Bunkers", "Bunkering", new DateTime(2011, 7, 12)),
                new PortOperation("Discharge", "Discharging", new DateTime(2011, 7, 11))
            });

        /// <summary>
        /// Leaves every field except portOperations at its default, so names, friends and
        /// additionalInfo stay null.
        /// </summary>
        public TestPerson()
        {
        }

        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                lastName = value;
            }
        }

        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                firstName = value;
            }
        }

        public string MiddleName
        {
            get
            {
                return middleName;
            }
            set
            {
                middleName = value;
            }
        }

        public List<TestPerson> Friends
        {
            get
            {
                return friends;
            }
            set
            {
                friends = value;
            }
        }

        /// <summary>
        /// Builds a new fixed-size string array on each call. Through IList it can be read and
        /// indexed, but Add or Remove throw NotSupportedException.
        /// </summary>
        public IList SimpleListProperty
        {
            get
            {
                return new string[] { "First", "Second", "Third" };
            }
        }

        public List<PortOperation> PortOperations
        {
            // Returns the same list instance every time, so changes a caller makes to it stay on
            // this person.
            get { return portOperations; }
        }

        /// <summary>
        /// Each call returns a new list of two distinct instances.
        /// </summary>
        public List<NonComparableItem> GetNonComparableItems()
        {
            return new List<NonComparableItem>() { new NonComparableItem(), new NonComparableItem() };
        }

        public List<string> GetProblemItems()
        {
            // Holds two nulls and two empty strings around the out-of-order values "B" and "A".
            return new List<string> { null, string.Empty, "B", null, "A", string.Empty };
        }

        // constant value accessors
        public int ZeroValue { get { return 0; } }
        public int OneValue { get { return 1; } }
        public int TwoValue { get { return 2; } }
        public bool TrueValue { get { return true; } }
        public bool FalseValue { get { return false; } }
        public object NullValue { get { return null; } }
        /// <summary>
        /// There is no setter, so the value can only come from the six-argument constructor.
        /// </summary>
        public bool IsMarried { get { return isMarried; } }
        public double DoubleValue { get { return 1842.787; } }

        public DateTime? DateOfBirth { get { return dateOfBirth; } }
        public DateTime? DateOfDeath { get { return dateOfDeath; } }

        /// <summary>
        /// Returns -1 when there is no birth date. Otherwise it is measured against DateTime.Now,
        /// so the value can change between calls.
        /// </summary>
        public int Age 
        { 
            get 
            {
                if (DateOfBirth == null)
                {
                    return -1;
                }
                else
                {
                    return DateTimeHelper.GetAgeInYears(DateOfBirth.Value, DateTime.Now);
                }
            } 
        }

        /// <summary>
        /// Depends on AgeAtDeath, so a death date without a birth date still gives false.
        /// </summary>
        public bool IsDead
        {
            get
            {
                return AgeAtDeath != null;
            }
        }

        /// <summary>
        /// Null unless both dates are present. Otherwise it is the age in years from birth to
        /// death.
        /// </summary>
        public int? AgeAtDeath
        {
            get
            {
                if (DateOfDeath == null || DateOfBirth == null) 
                {
                    return null;
                }
                else
                {
                    return DateTimeHelper.GetAgeInYears(this.DateOfBirth.Value, DateOfDeath.Value);
                }
            }
        }

        public AdditionalInfo AdditionalInfo
        {
            get
            {
                return additionalInfo;
            }
            set
            {
                additionalInfo = value;
            }
        }

        /// <summary>
        /// Chaining to this() adds nothing beyond the field initializer. Friends and AdditionalInfo
        /// remain null until set.
        /// </summary>
        public TestPerson(string firstName, string lastName, string middleName, bool isMarried, DateTime? dateOfBirth, DateTime? dateOfDeath = null)
            : this()
        {
            this.firstName = firstName;
            this.lastName = lastName;
            this.middleName = middleName;
            this.isMarried = isMarried;
            this.dateOfBirth = dateOfBirth;
            this.dateOfDeath = dateOfDeath;
        }

        /// <summary>
        /// A negative span, so adding it to a date moves the date back forty days.
        /// </summary>
        public TimeSpan FortyDaysAgo
        {
            get
            {
                return TimeSpan.FromDays(-40);
            }
        }

        public TimeSpan In32Days
        {
            get
            {
                return TimeSpan.FromDays(32);
            }
        }

        #region IDisplayText Members

        public string DisplayText
        {
            // Formats this instance with the first-name-then-last-name template, with no format
            // provider, no dictionary and an empty argument array.
            get { return FormatHelper.Format("$FirstName$$[ ]LastName$", this, (IFormatProvider)null, false, 0, (Dictionary<string, object>)null, new object[0]); }
        }

        #endregion

        public override string ToString()
        {
            // Uses the same call as DisplayText but with a template that puts LastName before
            // FirstName.
            return FormatHelper.Format("$LastName$$[, ]FirstName$", this, (IFormatProvider)null, false, 0, (Dictionary<string, object>)null, new object[0]);
        }
    }
}
