using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Framework
{
    /// <summary>
    /// Cache for a delegate that can get the value of a specified member path for a target type.
    /// </summary>
    public static class MemberPathCache
    {
        /// <summary>
        /// Dictionary token to type and path pair.  We define the custom type rather than using a
        /// string concatenation to handle the case where the type name contains a dot or the
        /// concatenated key is ambiguous.
        /// </summary>
        internal sealed class TypeAndPath : IEquatable<TypeAndPath>
        {
            /// <summary>
            /// Both parts of the key are compared by equality, so a type and a path with the same
            /// dotted text never collide.
            /// </summary>
            private readonly Type type;
            private readonly String path;

            /// <summary>
            /// Initializes a new instance of the <see cref="TypeAndPath"/> class.
            /// </summary>
            public TypeAndPath(Type type, String path)
            {
                this.type = type;
                this.path = path;
            }

            /// <summary>
            /// Determines whether the specified Object is equal to the current Object.
            /// </summary>
            public override Boolean Equals(Object obj)
            {
                // The exact type check keeps a subclass instance from ever comparing equal to a
                // key.
                if (obj == null || obj.GetType() != typeof(TypeAndPath))
                    return false;

                return this.Equals((TypeAndPath)obj);
            }

            /// <summary>
            /// Determines whether the specified Object is equal to the current Object.
            /// </summary>
            public Boolean Equals(TypeAndPath other)
            {
                if (other == null)
                    return false;

                return ((this.type == other.type) &&
                        (this.path == other.path));
            }

            /// <summary>
            /// Returns the hash code for this Object.
            /// </summary>
            public override Int32 GetHashCode()
            {
                // Assumes neither part is null; GetValue filters out a null or empty path, and
                // target.GetType() never yields null.
                return this.type.GetHashCode() ^ this.path.GetHashCode();
            }

            /// <summary>
            /// Provides a human-readable string representation of the Object.
            /// </summary>
            public override String ToString()
            {
                return this.type + "." + this.path;
            }
        }

        /// <summary>
        /// Dictionary of type-path to accessor delegate.
        /// </summary>
        private static readonly Dictionary<TypeAndPath, GenericGetter> Cache = new Dictionary<TypeAndPath, GenericGetter>();

        /// <summary>
        /// Returns a member path value from a target instance.
        /// </summary>
        /// <param name="target">Instance to get the value from. May be null to return null.</param>
        /// <param name="path">Path to the public field or property to get the value from.</param>
        /// <returns></returns>
        public static Object GetValue(Object target, String path)
        {
            // Both a null target and an empty path yield null here, whereas LocalMemberPathCache
            // returns the target itself in those cases.
            if (target == null || String.IsNullOrEmpty(path))
                return null;

            // Any failure, whether building the IL, a null member partway along the path, or a
            // throwing getter, comes back as null instead of an exception.
            try
            {
                // Get an expression tree from the cache
                GenericGetter getter = GetAccessor(target.GetType(), path);
                // A null getter means some segment matched no property, field or method, so the
                // reflection walk is tried on the runtime type of each value instead.
                if (getter == null)
                    return ManualGetter(target, path);

                // Return the invoked expression
                return getter(target);
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Gets a cached property or field accessor using the specified type and path. If 
        /// the accessor is not in the cache, it is built and then added to the cache.
        /// </summary>
        internal static GenericGetter GetAccessor(Type type, String path)
        {
            TypeAndPath key = new TypeAndPath(type, path);

            GenericGetter getter;
            // The Dictionary is locked, so calls on several threads at once are safe; a miss
            // builds the getter and stores it, and a null result is also cached.
            lock (Cache)
            {
                if (!Cache.TryGetValue(key, out getter))
                {
                    getter = CreateDynamicGetter(type, path);
                    Cache[key] = getter;
                }
            }

            return getter;
        }

        private static Object NullGetter(Object target)
        {
            return null;
        }

        /// <summary>
        /// Members are resolved against the runtime type at every step, so a member declared only
        /// on a derived type is found even when the declared type lacks it.
        /// </summary>
        internal static Object ManualGetter(Object target, String path)
        {
            foreach (String propertyOrField in path.Split('.'))
            {
                MemberInfo memberInfo = GetMemberInfo(target.GetType(), propertyOrField);

                if (memberInfo == null)
                    return null;

                if (memberInfo is PropertyInfo)
                {
                    target = ((PropertyInfo)memberInfo).GetValue(target, null);
                }
                else if (memberInfo is FieldInfo)
                {
                    target = ((FieldInfo)memberInfo).GetValue(target);
                }
                else
                {
                    // GetMemberInfo returns a property, field or method, so anything else here is
                    // a method, invoked with no arguments.
                    target = ((MethodInfo)memberInfo).Invoke(target, null);
                }

                // A null partway along ends the walk with null rather than throwing on the next
                // segment.
                if (target == null)
                    return null;
            }

            return target;
        }

        /// <summary>
        /// Builds a dynamic getter.
        /// </summary>
        private static GenericGetter CreateDynamicGetter(Type rootType, String path)
        {
            // Stores the IL instructions which will be converted to a dynamic method.
            DynamicMethod method = new DynamicMethod("", typeof(Object), new [] { typeof(Object) }, rootType.Module, true);
            // The getter takes the target as Object and returns Object, and skipping visibility
            // checks lets it read non-public members.
            ILGenerator generator = method.GetILGenerator();
            
            Label retLabel = generator.DefineLabel();
            Type currentType = rootType;

            // Cut the path into parts
            String[] parts = path.Split('.');

            // Load the target instance
            generator.Emit(OpCodes.Ldarg_0);     

            // Loop through each property in the path
            for (Int32 i = 0; i < parts.Length; i++)
            {
                // Contains an invokeable member info (field or method)
                MemberInfo memberInfo = GetMemberInfo(currentType, parts[i]);
                
                // No matching property/field or member was found
                if (memberInfo == null)
                    return null;

                // Returns a null getter when a segment does not match or is static, so the caller
                // falls back to ManualGetter; an unusable method instead returns NullGetter, and
                // every value then reads as null.
                if (memberInfo is FieldInfo)
                {
                    FieldInfo fieldInfo = (FieldInfo)memberInfo;
                    if (fieldInfo.IsStatic)
                        return null;

                    // If the type is a value type unbox it
                    if (currentType.IsValueType)
                        generator.Emit(OpCodes.Unbox, currentType);

                    // Ldfld works on an object reference or on the address that Unbox leaves for a
                    // boxed struct.
                    generator.Emit(OpCodes.Ldfld, fieldInfo);

                    currentType = fieldInfo.FieldType;
                }
                else
                {
                    // Is it a property or method
                    MethodInfo methodInfo = memberInfo as PropertyInfo != null 
                        ? ((PropertyInfo)memberInfo).GetGetMethod(true)
                        : memberInfo as MethodInfo;
                    if (methodInfo != null && methodInfo.IsStatic)
                        return null;

                    // Make sure it's a valid method 
                    if (methodInfo == null || methodInfo.GetParameters().Length != 0 || methodInfo.ReturnType == typeof(void))
                        return NullGetter;

                    // If the type is a value type and it is targeting this type then unbox it
                    if (currentType.IsValueType && currentType == methodInfo.DeclaringType)
                        generator.Emit(OpCodes.Unbox, currentType);

                    // A virtual getter dispatches through Callvirt, which also throws on a null
                    // target; a non-virtual one uses Call.
                    generator.Emit(methodInfo.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, methodInfo);
                    currentType = methodInfo.ReturnType;
                }

                // If the current type is a value type then box it
                if (currentType.IsValueType)
                {
                    // Boxing keeps the stack holding an Object, so the next step, or the return,
                    // always sees a reference.
                    generator.Emit(OpCodes.Box, currentType);
                }
                else if (i < parts.Length - 1)
                {
                    // If it's a reference type and the value is null then go to the return label
                    generator.Emit(OpCodes.Dup);
                    // Dup keeps one copy of the value, so when it is null the branch leaves that
                    // null on the stack as the return value.
                    generator.Emit(OpCodes.Ldnull);
                    generator.Emit(OpCodes.Ceq);
                    // Only segments before the last are checked; a null final value is simply
                    // returned.
                    generator.Emit(OpCodes.Brtrue_S, retLabel);
                }
            }

            // Add the return label which is used for null checks
            generator.MarkLabel(retLabel);

            // Return the value
            generator.Emit(OpCodes.Ret);

            // CreateDelegate is where invalid IL, such as a mismatched struct, would surface, and
            // GetValue's catch turns that into null.
            return (GenericGetter)method.CreateDelegate(typeof(GenericGetter));
        }

        /// <summary>
        /// Gets a <see cref="MemberInfo"/> for a property, field or method given a type.
        /// </summary>
        private static MemberInfo GetMemberInfo(Type type, String name)
        {
            // Lookup order is property, then field, then parameterless method; each first tries an
            // exact public match and then a case-insensitive match that includes non-public and
            // static members.
            MemberInfo retVal = MemberPathCache.GetPropertyInfo(type, name);
            if (retVal == null)
            {
                retVal = MemberPathCache.GetFieldInfo(type, name);
                if (retVal == null)
                {
                    retVal = GetSimpleMethodInfo(type, name);
                }
            }
            return retVal;
        }

        /// <summary>Given a type, gets a <see cref="MethodInfo"/> with the given name off that type.</summary>
        private static MethodInfo GetSimpleMethodInfo(Type type, String name)
        {
            // Overloads with the same name make GetMethod throw AmbiguousMatchException, which
            // reaches the caller's catch.
            return type.GetMethod(name) ??
                   type.GetMethod(name,
                                  BindingFlags.IgnoreCase
                                  | BindingFlags.Instance
                                  | BindingFlags.Static
                                  | BindingFlags.Public
                                  | BindingFlags.NonPublic);
        }

        /// <summary>Gets a <see cref="MemberInfo"/> accessor for a property with the given type information.</summary>
        private static PropertyInfo GetPropertyInfo(Type type, String name)
        {
            return type.GetProperty(name) ??
                   type.GetProperty(name,
                                    BindingFlags.IgnoreCase
                                    | BindingFlags.Instance
                                    | BindingFlags.Static
                                    | BindingFlags.Public
                                    | BindingFlags.NonPublic);
        }

        /// <summary>Gets a <see cref="MemberInfo"/> accessor for a field with the given type information.</summary>
        private static FieldInfo GetFieldInfo(Type type, String name)
        {
            return type.GetField(name) ??
                   type.GetField(name,
                                 BindingFlags.IgnoreCase
                                 | BindingFlags.Instance
                                 | BindingFlags.Static
                                 | BindingFlags.Public
                                 | BindingFlags.NonPublic);
        }
    }
}
