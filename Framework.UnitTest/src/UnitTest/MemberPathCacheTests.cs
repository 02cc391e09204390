/*
 * Tests MemberPathCache.GetValue, which takes a target and a dot-separated path of field, property
 * or parameterless method names and returns the value reached, boxed as object. A class graph and
 * a struct graph are built once in the static constructor and never changed afterward. Each test
 * reads a value directly and through GetValue, then compares the two with Assert.AreEqual. The
 * tests cover single steps, inherited and overridden methods, two-step paths, and inputs where the
 * tests expect null instead of an exception; a few build MemberPathCache.TypeAndPath directly to
 * check its display text and Equals.
 */
using System;
using System.Text;
using NUnit.Framework;

namespace Framework.UnitTest
{
    [TestFixture]
    public class MemberPathCacheTests
    {
        #region Test Fixture

        /// <summary>
        /// Base type whose methods check that a name lookup reaches members declared on a parent
        /// class as well as on the target's own type.
        /// </summary>
        public class MyBaseClass
        {
            public string GetBaseClassString()
            {
                return "FromBase";
            }

            /// <summary>
            /// Virtual so MyClass can override it; the expected value is "Overridden", so a match
            /// needs the call to dispatch on the runtime type.
            /// </summary>
            public virtual string GetBaseClassVirtualString()
            {
                return "FromBase";
            }
        }


        /// <summary>
        /// Exposes the same string, int, class and struct values three ways, as a field, a
        /// read-only property and a method, so every access kind is checked against one stored
        /// value.
        /// </summary>
        public class MyClass : MyBaseClass
        {
            public string StringField;
            public int IntField;
            public MyClass ClassField;
            public MyStruct StructField;

            public string StringProperty
            {
                get { return this.StringField; }
            }

            public int IntProperty
            {
                get { return this.IntField; }
            }

            public MyClass ClassProperty
            {
                get { return this.ClassField; }
            }

            public MyStruct StructProperty
            {
                get { return this.StructField; }
            }

            public string GetString()
            {
                return this.StringField;
            }

            public int GetInt()
            {
                return this.IntField;
            }

            public MyClass GetMyClass()
            {
                return this.ClassField;
            }

            public MyStruct GetMyStruct()
            {
                return this.StructField;
            }

            public override string GetBaseClassVirtualString()
            {
                return "Overridden";
            }

            /// <summary>
            /// The declared return type object hides the MyStruct inside, so a path that goes on
            /// past this step must find its next member from the runtime type.
            /// </summary>
            public object GetMyStructAsObject()
            {
                return this.StructField;
            }

            /// <summary>
            /// Returns null so a path through it has a null link in the middle.
            /// </summary>
            public object GetNull()
            {
                return null;
            }

            /// <summary>
            /// Throws on every call, for the test that expects GetValue to give null instead of
            /// letting the exception out.
            /// </summary>
            public object IThrow()
            {
                throw new Exception();
            }

            /// <summary>
            /// Setter-only property: it has a name to match but nothing to read.
            /// </summary>
            public string CanSetOnly
            {
                set { }
            }
        }


        /// <summary>
        /// Value-type mirror of MyClass. As a target or a step result it travels as a boxed copy,
        /// and Assert.AreEqual compares such copies with ValueType.Equals field by field, not by
        /// reference.
        /// </summary>
        public struct MyStruct
        {
            public string StringField;
            public int IntField;
            public MyClass ClassField;
            public MyInnerStruct StructField;

            public string StringProperty
            {
                get { return this.StringField; }
            }

            public int IntProperty
            {
                get { return this.IntField; }
            }

            public MyClass ClassProperty
            {
                get { return this.ClassField; }
            }

            public MyInnerStruct StructProperty
            {
                get { return this.StructField; }
            }

            public string GetString()
            {
                return this.StringField;
            }

            public int GetInt()
            {
                return this.IntField;
            }

            public MyClass GetMyClass()
            {
                return this.ClassField;
            }

            public MyInnerStruct GetMyStruct()
            {
                return this.StructField;
            }

            /// <summary>
            /// Third level of nesting, reached only through MyStruct.StructField in the two-step
            /// paths.
            /// </summary>
            public struct MyInnerStruct
            {
                public string InnerString;
                public int InnerInt;

                public MyInnerStruct(string stringValue, int intValue)
                {
                    this.InnerString = stringValue;
                    this.InnerInt = intValue;
                }
            }
        }

        #endregion

        #region Test Fixture Setup

        /// <summary>
        /// Filled once by the static constructor before any test runs; no test assigns to them, so
        /// the order the tests run in does not change their inputs.
        /// </summary>
        private static readonly MyClass RootClass;
        private static readonly MyStruct RootStruct;

        /// <summary>
        /// Worked values: RootClass holds "abc"/123 and its ClassField holds "ABC"/456. That inner
        /// ClassField has a null ClassField, so class chains stop after two levels.
        /// </summary>
        static MemberPathCacheTests()
        {
            RootClass = new MyClass();
            RootClass.StringField = "abc";
            RootClass.IntField = 123;
            RootClass.ClassField = new MyClass();
            RootClass.ClassField.StringField = "ABC";
            RootClass.ClassField.IntField = 456;
            RootClass.ClassField.ClassField = null;
            RootClass.ClassField.StructField = new MyStruct();
            RootClass.StructField = new MyStruct();
            // RootClass is a reference, so StructField is a variable here and these assignments
            // change the stored struct in place, not a temporary copy.
            RootClass.StructField.StringField = "ABC";
            RootClass.StructField.IntField = 456;
            RootClass.StructField.ClassField = null;
            RootClass.StructField.StructField = new MyStruct.MyInnerStruct("CSS1", 1);

            // Fields of a static readonly struct can be assigned only inside the static
            // constructor; after it finishes, RootStruct is fixed.
            RootStruct = new MyStruct();
            RootStruct.StringField = "abc";
            RootStruct.IntField = 123;
            RootStruct.ClassField = new MyClass();
            RootStruct.ClassField.StringField = "ABC";
            RootStruct.ClassField.IntField = 456;
            RootStruct.ClassField.ClassField = null;
            RootStruct.ClassField.StructField = new MyStruct();
            // The inner struct gets "SSS2" and 2, which the nested struct-in-struct tests read
            // back.
            RootStruct.StructField = new MyStruct.MyInnerStruct("SSS2", 2);
        }

        #endregion

        #region Tests from a class

        #region Base Class Methods
        /// <summary>
        /// The method is declared on MyBaseClass and returns "FromBase", so the lookup must search
        /// the parent type.
        /// </summary>
        [Test]
        public void Test_Class_String_ByBaseClassMethod()
        {
            Assert.AreEqual(
                RootClass.GetBaseClassString(),
                MemberPathCache.GetValue(RootClass, "GetBaseClassString"));
        }

        [Test]
        public void Test_Class_String_ByBaseClassOverriddenMethod()
        {
            Assert.AreEqual(
                RootClass.GetBaseClassVirtualString(),
                MemberPathCache.GetValue(RootClass, "GetBaseClassVirtualString"));
        }
        #endregion

        #region Fields

        [Test]
        public void Test_Class_String_ByField()
        {
            Assert.AreEqual(
                RootClass.StringField,
                MemberPathCache.GetValue(RootClass, "StringField"));
        }

        [Test]
        public void Test_Class_Int_ByField()
        {
            Assert.AreEqual(
                RootClass.IntField,
                MemberPathCache.GetValue(RootClass, "IntField"));
        }

        [Test]
        public void Test_Class_Class_ByField()
        {
            // MyClass does not override Equals, so this passes only if GetValue returns the very
            // instance held in ClassField.
            Assert.AreEqual(
                RootClass.ClassField,
                MemberPathCache.GetValue(RootClass, "ClassField"));
        }

        [Test]
        public void Test_Class_Struct_ByField()
        {
            // The returned copy is a different box, but the field-by-field comparison makes it
            // equal to RootClass.StructField.
            Assert.AreEqual(
                RootClass.StructField,
                MemberPathCache.GetValue(RootClass, "StructField"));
        }

        #endregion

        #region Properties

        [Test]
        public void Test_Class_String_ByProperty()
        {
            Assert.AreEqual(
                RootClass.StringProperty,
                MemberPathCache.GetValue(RootClass, "StringProperty"));
        }

        [Test]
        public void Test_Class_Int_ByProperty()
        {
            Assert.AreEqual(
                RootClass.IntProperty,
                MemberPathCache.GetValue(RootClass, "IntProperty"));
        }

        [Test]
        public void Test_Class_Class_ByProperty()
        {
            Assert.AreEqual(
                RootClass.ClassProperty,
                MemberPathCache.GetValue(RootClass, "ClassProperty"));
        }

        [Test]
        public void Test_Class_Struct_ByProperty()
        {
            Assert.AreEqual(
                RootClass.StructProperty,
                MemberPathCache.GetValue(RootClass, "StructProperty"));
        }

        #endregion

        #region Methods

        [Test]
        public void Test_Class_String_ByMethod()
        {
            Assert.AreEqual(
                RootClass.GetString(),
                MemberPathCache.GetValue(RootClass, "GetString"));
        }

        [Test]
        public void Test_Class_Int_ByMethod()
        {
            Assert.AreEqual(
                RootClass.GetInt(),
                MemberPathCache.GetValue(RootClass, "GetInt"));
        }

        [Test]
        public void Test_Class_Class_ByMethod()
        {
            // GetMyClass and ClassProperty both return ClassField, so the reference comparison
            // holds for the method path too.
            Assert.AreEqual(
                RootClass.ClassProperty,
                MemberPathCache.GetValue(RootClass, "GetMyClass"));
        }

        [Test]
        public void Test_Class_Struct_ByMethod()
        {
            Assert.AreEqual(
                RootClass.StructProperty,
                MemberPathCache.GetValue(RootClass, "GetMyStruct"));
        }

        #endregion

        /// <summary>
        /// Object.ToString returns the full type name, with a plus sign joining the nested class to
        /// MemberPathCacheTests, so this checks that inherited Object methods are reachable as a
        /// step.
        /// </summary>
        [Test]
        public void Test_Class_ToString()
        {
            Assert.AreEqual(
                RootClass.ToString(),
                MemberPathCache.GetValue(RootClass, "ToString"));
        }
        #endregion

        #region Tests from a structure

        #region Fields

        [Test]
        public void Test_Struct_String_ByField()
        {
            // RootStruct is boxed when passed as the target; the field read from the box is "abc".
            Assert.AreEqual(
                RootStruct.StringField,
                MemberPathCache.GetValue(RootStruct, "StringField"));
        }

        [Test]
        public void Test_Struct_Int_ByField()
        {
            Assert.AreEqual(
                RootStruct.IntField,
                MemberPathCache.GetValue(RootStruct, "IntField"));
        }

        [Test]
        public void Test_Struct_Class_ByField()
        {
            Assert.AreEqual(
                RootStruct.ClassField,
                MemberPathCache.GetValue(RootStruct, "ClassField"));
        }

        [Test]
        public void Test_Struct_Struct_ByField()
        {
            Assert.AreEqual(
                RootStruct.StructField,
                MemberPathCache.GetValue(RootStruct, "StructField"));
        }

        #endregion

        #region Properties

        [Test]
        public void Test_Struct_String_ByProperty()
        {
            Assert.AreEqual(
                RootStruct.StringProperty,
                MemberPathCache.GetValue(RootStruct, "StringProperty"));
        }

        [Test]
        public void Test_Struct_Int_ByProperty()
        {
            Assert.AreEqual(
                RootStruct.IntProperty,
                MemberPathCache.GetValue(RootStruct, "IntProperty"));
        }

        [Test]
        public void Test_Struct_Class_ByProperty()
        {
            Assert.AreEqual(
                RootStruct.ClassProperty,
                MemberPathCache.GetValue(RootStruct, "ClassProperty"));
        }

        [Test]
        public void Test_Struct_Struct_ByProperty()
        {
            Assert.AreEqual(
                RootStruct.StructProperty,
                MemberPathCache.GetValue(RootStruct, "StructProperty"));
        }

        #endregion

        #region Methods

        [Test]
        public void Test_Struct_String_ByMethod()
        {
            Assert.AreEqual(
                RootStruct.GetString(),
                MemberPathCache.GetValue(RootStruct, "GetString"));
        }

        [Test]
        public void Test_Struct_Int_ByMethod()
        {
            Assert.AreEqual(
                RootStruct.GetInt(),
                MemberPathCache.GetValue(RootStruct, "GetInt"));
        }

        [Test]
        public void Test_Struct_Class_ByMethod()
        {
            Assert.AreEqual(
                RootStruct.ClassProperty,
                MemberPathCache.GetValue(RootStruct, "GetMyClass"));
        }

        [Test]
        public void Test_Struct_Struct_ByMethod()
        {
            Assert.AreEqual(
                RootStruct.StructProperty,
                MemberPathCache.GetValue(RootStruct, "GetMyStruct"));
        }

        #endregion

        /// <summary>
        /// ValueType.ToString on the boxed copy still returns the type name, so both sides give the
        /// same string.
        /// </summary>
        [Test]
        public void Test_Struct_ToString()
        {
            String expects = RootStruct.ToString();
            object actual = MemberPathCache.GetValue(RootStruct, "ToString");
            Assert.AreEqual(expects, actual);
        }

        #endregion

        #region Tests from other things

        /// <summary>
        /// Passes the string "null" as the target and a null path; the expected result is null, not
        /// an exception.
        /// </summary>
        [Test]
        public void Test_NullTargetReturnsNull()
        {
            Assert.IsNull(MemberPathCache.GetValue("null", null));
        }

        [Test]
        public void Cover_TypeAndPath_ToString()
        {
            // TypeAndPath pairs a Type with a path string; the expected display text
            // "System.DateTime.Day" is the type's full name and the path joined by a dot.
            MemberPathCache.TypeAndPath typeAndPath =
                new MemberPathCache.TypeAndPath(typeof(DateTime), "Day");

            Assert.AreEqual(
                "System.DateTime.Day",
                StringHelper.ToDisplayText(typeAndPath));
        }

        [Test]
        public void Cover_TypeAndPath_EqualsNullObject()
        {
            MemberPathCache.TypeAndPath typeAndPath =
                new MemberPathCache.TypeAndPath(typeof(DateTime), "Day");

            // The cast types the null argument as TypeAndPath, so overload resolution prefers an
            // Equals taking that type over Equals(object); either way the expected answer is
            // false.
            Assert.AreEqual(
                false,
                typeAndPath.Equals((MemberPathCache.TypeAndPath)null));
        }

        [Test]
        public void Cover_TypeAndPath_EqualsNotTypeAndPathObject()
        {
            MemberPathCache.TypeAndPath typeAndPath =
                new MemberPathCache.TypeAndPath(typeof(DateTime), "Day");

            // Guid.Empty is boxed into an object of an unrelated type, which must compare unequal
            // without throwing.
            Assert.AreEqual(
                false,
                typeAndPath.Equals(Guid.Empty));
        }

        [Test]
        public void Cover_ManualGetterCallsMethodWhichReturnsObject()
        {
            // The first step's declared type is object, which has no StringField. The expected
            // "ABC" can only come from finding StringField on the runtime type MyStruct.
            Assert.AreEqual(
                RootClass.GetMyStruct().StringField,
                MemberPathCache.GetValue(RootClass,"GetMyStructAsObject.StringField"));
        }

        [Test]
        public void Cover_ManualGetterBreaksIfNullInChain()
        {
            // GetNull yields null at the first step; the test expects the walk to stop and return
            // null, not throw a NullReferenceException at StringField.
            Assert.IsNull(
                MemberPathCache.GetValue(RootClass, "GetNull.StringField"));
        }

        [Test]
        public void Cover_NoGetterReturnsNullGetterObjectWhichAlwaysReturnsNull()
        {
            // With no getter there is nothing to read, and the expected result is null.
            Assert.IsNull(
                MemberPathCache.GetValue(RootClass, "CanSetOnly"));
        }

        [Test]
        public void Cover_InvalidPathReturnsNull()
        {
            // "123" matches no member of MyStruct, so the second step fails; the test expects null
            // rather than an exception.
            Assert.IsNull(
                MemberPathCache.GetValue(RootClass, "GetMyStructAsObject.123"));
        }

        [Test]
        public void Cover_ExceptionReturnsNull()
        {
            // IThrow throws, so this passes only if GetValue catches the exception and returns
            // null.
            Assert.IsNull(
                MemberPathCache.GetValue(RootClass, "IThrow"));
        }

        #endregion

        #region Nested Tests

        [Test]
        public void Test_Nested_Class_Class_String()
        {
            // Two reference steps: RootClass.ClassField, then its StringField "ABC".
            Assert.AreEqual(
                RootClass.ClassField.StringField,
                MemberPathCache.GetValue(RootClass, "ClassField.StringField"));
        }

        [Test]
        public void Test_Nested_Class_Class_Int()
        {
            Assert.AreEqual(
                RootClass.ClassField.IntField,
                MemberPathCache.GetValue(RootClass, "ClassField.IntField"));
        }

        [Test]
        public void Test_Nested_Class_Struct_String()
        {
            // Trace: the first step gives a boxed MyStruct copy, and the second reads its
            // StringField "ABC" from that copy.
            Assert.AreEqual(
                RootClass.StructField.StringField,
                MemberPathCache.GetValue(RootClass, "StructField.StringField"));
        }

        [Test]
        public void Test_Nested_Class_Struct_Int()
        {
            // Same walk as above ending at the int 456; the boxed int and the plain int compare as
            // equal numbers.
            Assert.AreEqual(
                RootClass.StructField.IntField,
                MemberPathCache.GetValue(RootClass, "StructField.IntField"));
        }

        [Test]
        public void Test_Nested_Struct_Class_String()
        {
            // The struct target is boxed, ClassField yields the shared MyClass instance, and
            // StringField gives "ABC".
            Assert.AreEqual(
                RootStruct.ClassField.StringField,
                MemberPathCache.GetValue(RootStruct, "ClassField.StringField"));
        }

        [Test]
        public void Test_Nested_Struct_Class_Int()
        {
            Assert.AreEqual(
                RootStruct.ClassField.IntField,
                MemberPathCache.GetValue(RootStruct, "ClassField.IntField"));
        }

        [Test]
        public void Test_Nested_Struct_Struct_String()
        {
            // Both steps are value types: RootStruct, then MyInnerStruct, whose InnerString is
            // "SSS2".
            Assert.AreEqual(
                RootStruct.StructField.InnerString,
                MemberPathCache.GetValue(RootStruct, "StructField.InnerString"));
        }

        [Test]
        public void Test_Nested_Struct_Struct_Int()
        {
            // Same struct-in-struct walk ending at InnerInt, expected to be 2.
            Assert.AreEqual(
                RootStruct.StructField.InnerInt,
                MemberPathCache.GetValue(RootStruct, "StructField.InnerInt"));
        }

        #endregion

    }
}
