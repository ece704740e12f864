using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melradex.Core.Common.MVVM {
	/// <summary>Provides functionality to notify registered clients about the
	/// occurence of a specific message.</summary>
	public class MessagesManager {
		/// <summary>
		/// Notifies registered clients to this message, and pass a specified settings.
		/// </summary>
		/// <param name="message">The message to notify registered clients. This can be used by customers to notify a specific objects.</param>
		/// <param name="parameter">The operation description.</param>
		public void NotifyRegistrants(object message, object parameter)
		{
			// Registered actions run before com listeners, so an exception from an action
			// propagates out and com listeners for this call are never reached.
			if (message == null) {
				throw new ArgumentException("Message is null");
			}

			Type parameterType;
			// verify that at least one listener registered to receive this message
			// explicitly cares about the type of a parameter being passed...
			if (_messageToActionsMap.TryGetParameterType(message, out parameterType) && parameterType == null) {
				// Only the first live registration's parameter type is checked, so all
				// registrations for one message are expected to share one parameter type.
				throw new TargetParameterCountException(
					string.Format("Cannot pass a parameter with message '{0}'. Registered action(s) expect no parameter.",
					              message));
			}

			var actions = _messageToActionsMap.GetActions(message);
			if (actions != null) {
				actions.ForEach(action => action.DynamicInvoke(parameter));
			}

			try {
				// A sequence of key/value pairs is forwarded as-is; any other parameter becomes
				// one pair keyed "Key" with its ToString text, or an empty string for null.
				IEnumerable<KeyValuePair<object, object>> parameters = parameter as IEnumerable<KeyValuePair<object, object>>;
				if (parameters == null) {
					parameters = new List<KeyValuePair<object, object>>() {new KeyValuePair<object, object>("Key", parameter != null ? parameter.ToString() : string.Empty)};
				}
				var parameterArray = parameters.ToArray();
				// Keys and values go out as two parallel arrays that match index by index, to a copy
				// of the listeners, so one may come or go meanwhile.
				List<MessagesComManager> listeners;
				lock (comListeners) {
					listeners = comListeners.ToList();
				}
				listeners.ForEach(comListener => comListener.SendComMessage(message.ToString(), parameterArray.Select(item => item.Key.ToString()).ToArray(), parameterArray.Select(item => item.Value.ToString()).ToArray()));
			}
			catch(Exception) {
			}
		}

		/// <summary>
		/// Notifies registered clients to this message.
		/// </summary>
		/// <param name="message">The message to notify registered clients. This can be used by customers to notify a specific objects.</param>
		public void NotifyRegistrants(object message)
		{
			if (message == null) {
				throw new ArgumentException("Message is null");
			}

			Type parameterType;
			// verify that no listener registered to receive this message
			// expects a parameter of a specific type...
			if (_messageToActionsMap.TryGetParameterType(message, out parameterType) && parameterType != null) {
				throw new TargetParameterCountException(
					string.Format(
						"Must pass a parameter of type {0} with this message. Registered action(s) expect it.",
						parameterType.FullName));
			}

			// Listeners receive empty key and value arrays when no parameter is sent.
			var actions = _messageToActionsMap.GetActions(message);
			if (actions != null) {
				actions.ForEach(action => action.DynamicInvoke());
			}

			List<MessagesComManager> listeners;
			lock (comListeners) {
				listeners = comListeners.ToList();
			}
			listeners.ForEach(comListener => comListener.SendComMessage(message.ToString(), new string[0], new string[0]));
		}

		/// <summary>
		/// Unregister a message from an instance method.
		/// </summary>
		/// <param name="message">The message that the instance is registered for.</param>
		/// <param name="callback">The method to execute when the message is broadcasted.</param>
		public void UnRegister(object message, Action callback)
		{
			if (message == null) {
				throw new ArgumentException("'message' cannot be null or empty.");
			}
			if (callback == null) {
				throw new ArgumentException("'action' cannot be null or empty.");
			}

			// Removal matches on both target and method, so the callback must have the same target
			// and method as the registered one.
			_messageToActionsMap.RemoveAction(message, callback.Target, callback.Method);
		}

		/// <summary>
		/// Registers an instance method to receive notification.
		/// </summary>
		/// <param name="message">The message that the instance must be registered for.</param>
		/// <param name="callback">The method to execute when the message is broadcasted.</param>
		public void Register(object message, Action callback)
		{
			// A null parameter type marks a registration that expects no parameter.
			Register(message, callback, null);
		}
		/// <summary>
		/// Registers an instance method to receive a custom message and data.
		/// </summary>
		/// <typeparam name="T">Type of argument of callback action.</typeparam>
		/// <param name="message">The message that the instance must be registered for.</param>
		/// <param name="callback">The method to execute when the message is broadcasted.</param>
		public void Register<T>(object message, Action<T> callback)
		{
			Register(message, callback, typeof(T));
		}

		/// <summary>
		/// Unregister a message from an instance method.
		/// </summary>
		/// <param name="message">The message that the instance is registered for.</param>
		/// <param name="callback">The method to execute when the message is broadcasted.</param>
		public void UnRegister<T>(object message, Action<T> callback)
		{
			if (message == null) {
				throw new ArgumentException("'message' cannot be null or empty.");
			}
			if (callback == null) {
				throw new ArgumentException("'action' cannot be null or empty.");
			}
			_messageToActionsMap.RemoveAction(message, callback.Target, callback.Method);
		}

		private readonly MessageToActionsMap _messageToActionsMap = new MessageToActionsMap();
		private readonly List<MessagesComManager> comListeners = new List<MessagesComManager>();

		internal void RegisterComManager(MessagesComManager messagesComManager)
		{
			lock (comListeners) {
				comListeners.Add(messagesComManager);
			}
		}

		internal void UnRegisterComManager(MessagesComManager messagesComManager)
		{
			lock (comListeners) {
				comListeners.Remove(messagesComManager);
			}
		}

		private void Register(object message, Delegate callback, Type parameterType)
		{
			if (callback == null) {
				throw new ArgumentNullException("callback");
			}

			_messageToActionsMap.AddAction(message, callback.Target, callback.Method, parameterType);
		}

		/// <summary>
		/// Keeps callbacks per message as weak entries, so a registration never keeps its target
		/// alive.
		/// </summary>
		internal class MessageToActionsMap
		{
			readonly ConcurrentDictionary<object, List<WeakAction>> _map = new ConcurrentDictionary<object, List<WeakAction>>();

			internal void AddAction(object message, object target, MethodInfo method, Type actionType)
			{
				if (method == null) {
					throw new ArgumentNullException("method");
				}

				// The lock is the one GetActions takes, so lists are made, changed and read one
				// thread at a time.
				lock (_map) {
					if (!_map.ContainsKey(message)) {
						_map[message] = new List<WeakAction>();
					}

					// Duplicates are kept: registering the same callback twice makes it run twice, and
					// one UnRegister removes every match.
					_map[message].Add(new WeakAction(target, method, actionType));
				}
			}

			internal void RemoveAction(object message, object target, MethodInfo method)
			{
				lock (_map) {
					if (!_map.ContainsKey(message)) {
						return;
					}

					var weakActions = _map[message];
					foreach (var weakAction in weakActions.Where(weakAction =>
																 { var action = weakAction.CreateAction();
																 // Entries whose target has been collected are
																 // dropped here as well.
																 if (action == null)
																 	return true;
																 return action.Method == method && action.Target == target;
				                                                 }).ToArray()) {
						weakActions.Remove(weakAction);
					}

					// Removing the emptied key makes TryGetParameterType report no registrants.
					if (weakActions.Count == 0) {
						_map.TryRemove(message, out _);
					}
				}
			}

			/// <summary>
			/// Returns null when nothing is registered; entries whose target has been collected are
			/// pruned while the delegates are built.
			/// </summary>
			internal List<Delegate> GetActions(object message)
			{
				List<Delegate> actions;

				lock (_map) {
					if (!_map.ContainsKey(message)) {
						return null;
					}

					List<WeakAction> weakActions = _map[message];
					actions = new List<Delegate>(weakActions.Count);

					// Walks from the end so removing a dead entry doesn't shift the ones still to
					// visit; the list is reversed below to give registration order.
					for (int i = weakActions.Count - 1; i > -1; --i) {
						var weakAction = weakActions[i];
						if (weakAction == null) {
							continue;
						}

						Delegate action = weakAction.CreateAction();
						if (action != null) {
							actions.Add(action);
						}
						else {
							weakActions.Remove(weakAction);
						}
					}

					if (weakActions.Count == 0) {
						_map.TryRemove(message, out _);
					}
				}

				// Reversed back to registration order.
				actions.Reverse();
				return actions;
			}

			/// <summary>
			/// Returns false with a null type when the message has no entries.
			/// </summary>
			internal bool TryGetParameterType(object message, out Type parameterType)
			{
				parameterType = null;
				List<WeakAction> weakActions;
				lock (_map) {
					if (!_map.TryGetValue(message, out weakActions) || weakActions.Count == 0) {
						return false;
					}

					parameterType = weakActions[0].ParameterType;
					return true;
				}
			}


			/// <summary>
			/// Holds a method with a weak reference to its target, so the target can be collected
			/// at any time, after which the entry stops firing.
			/// </summary>
			internal class WeakAction
			{
				readonly MethodInfo _method;
				internal readonly Type ParameterType;
				readonly Type _delegateType;
				readonly WeakReference _targetRef;


				internal WeakAction(object target, MethodInfo method, Type parameterType)
				{
					// A null target means a static method, bound without a reference.
					_targetRef = target == null ? null : new WeakReference(target);
					_method = method;
					ParameterType = parameterType;

					_delegateType = parameterType == null
										? typeof(Action)
										: typeof(Action<>).MakeGenericType(parameterType);
				}

				/// <summary>
				/// Returns null once the target is gone or binding fails; callers treat null as a
				/// dead entry and drop it.
				/// </summary>
				internal Delegate CreateAction()
				{
					if (_targetRef == null) {
						return Delegate.CreateDelegate(_delegateType, _method);
					}

					try {
						object target = _targetRef.Target;
						if (target != null) {
							return Delegate.CreateDelegate(_delegateType, target, _method);
						}
					}
					catch (Exception) {
					}

					return null;
				}
			}
		}
	}
}
