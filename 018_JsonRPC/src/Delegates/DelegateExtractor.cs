/*
 * Turns a reflected MethodInfo into a MethodCallInvokeDelegate that takes a target object and an
 * argument array. For methods with at most ten parameters, it picks a generic helper by parameter
 * count and by whether the method returns void. It closes that helper over the target, parameter
 * and return types, and the helper binds a strongly typed open-instance Action or Func, so each
 * later call only casts its arguments instead of reflecting. The static constructor fills both
 * lookup tables before any helper is chosen. Methods with more parameters fall back to
 * MethodInfo.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace JsonRPC.Delegates
{
	public static class DelegateExtractor
	{
		/// <summary>
		/// Indexed by parameter count: entry n holds the open generic GetFuncHelperArg{n}. The
		/// length of 11 covers methods with 0 to 10 parameters and also sets the cutoff checked in
		/// GetGenericHelperForArguments.
		/// </summary>
		private static readonly MethodInfo[] funcHelper = new MethodInfo[11];
		/// <summary>
		/// Same indexing as funcHelper, but for the void-returning GetActionHelperArg{n} methods.
		/// </summary>
		private static readonly MethodInfo[] actionHelper = new MethodInfo[11];
		
		/// <summary>
		/// Runs once before the class is first used, and resolves each helper by building its name
		/// from the index; for example, index 3 yields GetFuncHelperArg3 and GetActionHelperArg3.
		/// </summary>
		static DelegateExtractor()
		{
			var type = typeof(DelegateExtractor);
			
			for (
				var numberOfArguments = 0; 
				numberOfArguments < DelegateExtractor.funcHelper.Length; 
				numberOfArguments++)
			{
				// The lookup searches only non-public static members, and a name that matches
				// nothing leaves a null entry in the table.
				DelegateExtractor.funcHelper[numberOfArguments] = type.GetMethod(
					string.Format("GetFuncHelperArg{0}", numberOfArguments),
					BindingFlags.Static | BindingFlags.NonPublic);
				DelegateExtractor.actionHelper[numberOfArguments] = type.GetMethod(
					string.Format("GetActionHelperArg{0}", numberOfArguments),
					BindingFlags.Static | BindingFlags.NonPublic);
			}
		}
		
		/// <summary>
		/// Uses ReflectedType, the type the MethodInfo was obtained from, as the target type of the
		/// typed delegate.
		/// </summary>
		public static MethodCallInvokeDelegate GetDelegate(MethodInfo method)
			=> DelegateExtractor.GetDelegate(method.ReflectedType, method);

		/// <summary>
		/// Returns null for a null method. Otherwise it returns either a typed delegate built by a
		/// helper or MethodInfo.Invoke, and both are called as (target, args).
		/// </summary>
		public static MethodCallInvokeDelegate GetDelegate(Type instanceType, MethodInfo method)
		{
			if (method == null)
			{
				return null;
			}

			var parameters = method.GetParameters();
			var helper = DelegateExtractor.GetGenericHelperForArguments(instanceType, method, parameters);

			// Reached only when the method has more parameters than the helper tables cover.
			if (helper == null)
			{
				// Use non-generic system.
				return method.Invoke;
			}

			// The helper is static, so the invocation target is null, and its single argument is
			// the MethodInfo to bind.
			return (MethodCallInvokeDelegate)helper.Invoke(null, new object[] { method });
		}

		private static MethodInfo GetGenericHelperForArguments(Type instanceType, MethodInfo method, ParameterInfo[] parameters)
		{
			// Eleven or more parameters exceed the tables, which end at GetFuncHelperArg10 and
			// GetActionHelperArg10.
			if (parameters.Length >= DelegateExtractor.funcHelper.Length)
			{
				return null;
			}

			// Type arguments follow the helpers' generic parameter order: the target type first,
			// then one per method parameter, then the return type only for non-void methods.
			var genericTypes = new List<Type> { instanceType };
			genericTypes.AddRange(parameters.Select(parameter => parameter.ParameterType));

			if (method.ReturnType != typeof(void))
			{
				genericTypes.Add(method.ReturnType);
			}

			// Example: int Add(int a, int b) declared on Calc gives [Calc, int, int, int] and
			// funcHelper[2], while void Reset() gives [Calc] and actionHelper[0]. In each case the
			// number of type arguments equals the chosen helper's generic arity.
			var helper = method.ReturnType == typeof(void)
				? DelegateExtractor.actionHelper[parameters.Length]
				: DelegateExtractor.funcHelper[parameters.Length];

			// Closing the generic method here means each call of the resulting delegate runs with
			// concrete types and no further reflection.
			return helper.MakeGenericMethod(genericTypes.ToArray());
		}

		#region Action helpers for void methods

		/// <summary>
		/// The static constructor finds each helper by its exact name string, so these names must
		/// keep the GetActionHelperArg{n} and GetFuncHelperArg{n} pattern.
		/// </summary>
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg0<TTarget>(MethodInfo method)
		{
			// With the target type as the first type argument, CreateDelegate binds an
			// open-instance delegate for an instance method: the object passed as TTarget becomes
			// the receiver of the call.
			var action = (Action<TTarget>)Delegate.CreateDelegate(typeof(Action<TTarget>), method);

			// The returned closure casts the untyped target and ignores args, and a void method
			// always yields null as the result.
			return (target, args) =>
			{
				action((TTarget)target);

				return null;
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg1<TTarget, TArg0>(MethodInfo method)
		{
			var action = (Action<TTarget, TArg0>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0>), method);
			
			return (target, args) =>
			{
				// Casting from object unboxes value-type arguments: a null entry for a value-type
				// parameter throws NullReferenceException, and a wrong type throws
				// InvalidCastException.
				action((TTarget)target, (TArg0)args[0]);

				return null;
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg2<TTarget, TArg0, TArg1>(MethodInfo method)
		{
			var action = (Action<TTarget, TArg0, TArg1>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1>), method);
			
			return (target, args) =>
			{
				// args must hold at least as many entries as the method has parameters. Extra
				// entries are ignored, and missing ones throw IndexOutOfRangeException.
				action((TTarget)target, (TArg0)args[0], (TArg1)args[1]);

				return null;
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg3<TTarget, TArg0, TArg1, TArg2>(MethodInfo method)
		{
			var action = (Action<TTarget, TArg0, TArg1, TArg2>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2>), method);

			return (target, args) =>
			{
				action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2]);

				return null;
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg4<TTarget, TArg0, TArg1, TArg2, TArg3>(MethodInfo method)
		{
			var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3>), method);

			return (target, args) =>
			{
				// Arguments map purely by position, args[i] to parameter i, with no handling of
				// names or default values.
				action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3]);

				return null;
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg5<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4>(MethodInfo method)
		{
			var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4>), method);

			return (target, args) =>
			{
				action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4]);

				return null;
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg6<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5>(MethodInfo method)
		{
			var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5>), method);

			return (target, args) =>
			{
				action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5]);

				return null;
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg7<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>(MethodInfo method)
		{
			var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>), method);

			return (target, args) =>
			{
				action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6]);

				return null;
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg8<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7>(MethodInfo method)
		{
			var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7>), method);

			return (target, args) =>
			{
				action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7]);

				return null;
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg9<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8>(MethodInfo method)
		{
			var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8>), method);

			return (target, args) =>
			{
				action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7], (TArg8)args[8]);

				return null;
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetActionHelperArg10<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9>(MethodInfo method)
		{
			var action = (Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9>)Delegate.CreateDelegate(typeof(Action<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9>), method);

			return (target, args) =>
			{
				// The largest action helper reads args[0] through args[9], matching the last table
				// slot.
				action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7], (TArg8)args[8], (TArg9)args[9]);

				return null;
			};
		}

		#endregion

		#region Func helpers for non-void methods

		/// <summary>
		/// Func helpers take TReturnValue as their last type argument, matching the return type
		/// appended last in GetGenericHelperForArguments.
		/// </summary>
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg0<TTarget, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TReturnValue>), method);

			return (target, args) =>
			{
				// A value-type result is boxed when it is returned as object.
				return action((TTarget)target);
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg1<TTarget, TArg0, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TArg0, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TReturnValue>), method);

			return (target, args) =>
			{
				// The same casting rules as the action helpers apply: each args entry is cast to
				// its parameter type before the typed call.
				return action((TTarget)target, (TArg0)args[0]);
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg2<TTarget, TArg0, TArg1, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TArg0, TArg1, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TReturnValue>), method);

			return (target, args) =>
			{
				return action((TTarget)target, (TArg0)args[0], (TArg1)args[1]);
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg3<TTarget, TArg0, TArg1, TArg2, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TArg0, TArg1, TArg2, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TReturnValue>), method);

			return (target, args) =>
			{
				return action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2]);
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg4<TTarget, TArg0, TArg1, TArg2, TArg3, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TReturnValue>), method);

			return (target, args) =>
			{
				return action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3]);
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg5<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TReturnValue>), method);

			return (target, args) =>
			{
				return action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4]);
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg6<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TReturnValue>), method);

			return (target, args) =>
			{
				return action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5]);
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg7<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TReturnValue>), method);

			return (target, args) =>
			{
				return action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6]);
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg8<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TReturnValue>), method);

			return (target, args) =>
			{
				return action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7]);
			};
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg9<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TReturnValue>), method);

			return (target, args) =>
			{
				return action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7], (TArg8)args[8]);
			};
		}

		/// <summary>
		/// The ten-parameter helper fills the last table entry; methods with more parameters never
		/// reach these helpers.
		/// </summary>
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private static MethodCallInvokeDelegate GetFuncHelperArg10<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TReturnValue>(MethodInfo method)
		{
			var action = (Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TReturnValue>)Delegate.CreateDelegate(typeof(Func<TTarget, TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TReturnValue>), method);

			return (target, args) =>
			{
				// The result of the typed Func is passed back unchanged, apart from boxing, as the
				// delegate's return value.
				return action((TTarget)target, (TArg0)args[0], (TArg1)args[1], (TArg2)args[2], (TArg3)args[3], (TArg4)args[4], (TArg5)args[5], (TArg6)args[6], (TArg7)args[7], (TArg8)args[8], (TArg9)args[9]);
			};
		}

		#endregion
	}
}
