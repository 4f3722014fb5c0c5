using System;
using ALDATO.EcoSystem;

// ReSharper disable CheckNamespace
namespace ALDATO.Annotations
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Kinds of implicit use, as bit flags; Default combines Access, Assign and fixed-signature
    /// instantiation, value 7.
    /// </summary>
    public enum ImplicitUseKindFlags
    {
            /// <summary>
            /// Default refers to later members, which C# allows in enum initialisers as long as
            /// there is no cycle.
            /// </summary>
            Default = Access | Assign | InstantiatedWithFixedConstructorSignature, 
        /// Elements with this flag are used 
        /// Example:
        /// 
        ///             [UsedImplicitly]
        ///             private int hiddenField;
        /// 
        ///         will never produce “Never used” warnings.
        ///             
            Access = 1,

        /// Classes with this flag are used 
        /// Example:
        /// 
        ///             [UsedImplicitly]
        ///             private int hiddenField;
        /// 
        ///         will never produce “Never assigned” warnings.
        ///             
            Assign = 2,

        /// Classes and structs with this flag are marked as ones instantiated by IoC container.
        /// Usually, the container injects instances through constructor arguments
        /// and ReSharper analyzes this (see ReSharper features for Dependency Injection pattern.)
        /// 
        /// Example:
        /// 
        ///             using System;
        ///             using System.Collections.Generic;
        /// 
        ///             namespace Boo
        ///             {
        ///               public class FooUsage
        ///               {                
        ///                [UsedImplicitly(ImplicitUseKindFlags.InstantiatedWithFixedConstructorSignature)]
        ///                private class Foo
        ///                {
        ///                  public Foo(IList<string> args, ICloneable bar)
        ///                  {
        ///                  }
        ///                }
        ///               }
        ///             }
        /// Here, usage of 'Boo.FooUsage.Foo' will never produce “Type is not instantiated explicitly“ warning.
        ///             
            InstantiatedWithFixedConstructorSignature = 4, 

        // <summary>Type is instantiated by IoC containers with any constructor.</summary> 
        /// Classes and structs with this flag are marked as ones instantiated by IoC container.
        /// ReSharper will not analyze the contructor given.
        /// 
        ///         Example:
        /// 
        ///         using System;
        ///         using System.Collections.Generic;
        /// 
        ///         namespace Boo
        ///         {
        ///           public class FooUsage
        ///           {                
        ///            [UsedImplicitly(ImplicitUseKindFlags.InstantiatedNoFixedConstructorSignature)]
        ///            private class Foo
        ///            {
        ///              public Foo(IList<string> args, ICloneable bar)
        ///              {
        ///              }
        ///            }
        ///           }
        ///         }
        /// Here, usage of 'Boo.FooUsage.Foo' will never produce “Type is not instantiated explicitly“ warning.
        ///             
            InstantiatedNoFixedConstructorSignature = 8
    }

    /// <summary>
    /// Which part of the marked entity counts as used; WithMembers is Itself plus Members, 1 | 2 =
    /// 3.
    /// </summary>
    public enum ImplicitUseTargetFlags
    {
            /// <summary>
            /// Default is Itself, value 1.
            /// </summary>
            Default = Itself,
        /// Target entity is the entity itself

        /// Example:
        /// 
        ///             [UsedImplicitly]
        ///             public class Foo
        ///             {
        ///             }
        ///  Entity 'Foo' will always be marked as used
        /// 
            Itself = 1,

        /// Members of target entity are used. What the members is defined
        /// by the target kind:
        ///         - Namespace: all containing classes.
        ///         - Type: all containing methods, subtypes and static fields,
        ///           constant fields and enum items.
        ///         - Method: all parameters.
        ///         - Parameter: none (its method is used already)
        ///         - Field: none
        /// 
        /// 
        /// Example:
        ///             [UsedImplicitly(ImplicitUseTargetFlags.Members)]
        ///             public class Application 
        ///             {
        ///               private void Foo()
        ///               {
        ///               }
        ///             }
        /// The methods of class 'Application' (even private) will be marked as used.
        /// 
            Members = 2,

        /// Target entity and all it's members (recursively) are used.
        /// Example:
        /// 
        ///            [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        ///            public class Application 
        ///            {
        ///              private void Foo()
        ///              {
        ///              }
        ///            }
        /// Class 'Application' itself will be marked as used as well as its
        /// methods (even private).
        /// 
            WithMembers = 3
    }
}
