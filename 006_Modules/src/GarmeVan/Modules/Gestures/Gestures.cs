using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Gestures;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Devices;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace GarmeVan.Modules.Gestures
{
	public class Gestures : IGestures
	{
		private readonly IDevices devices;
		private readonly ILogger logger;
		private readonly IMessageHandler messageHandler;

		private readonly ConcurrentDictionary<string, Gesture> gestures = new ConcurrentDictionary<string, Gesture>();

		private bool mouseDown;
		private readonly object lockObject = new object();
		private bool subscribedToMouse;
		private Mouse? mouseDevice;

		public Gestures(ILogger logger, IDevices devices, IMessageHandler messageHandler)
		{
			this.devices = devices;
			this.messageHandler = messageHandler;
			this.logger = logger;
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			if (mouseDevice != null)
				mouseDevice.DataGenerated -= OnPointerDevice_DataGenerated;
			mouseDevice = null;
			subscribedToMouse = false;

			foreach (Gesture gesture in gestures.Values)
				gesture.Dispose();
			gestures.Clear();
		}

		/// <inheritdoc/>
		public IGesture? FindGesture(string name)
		{
			_ = gestures.TryGetValue(name, out var gesture);
			return gesture;
		}

		/// <inheritdoc/>
		public IGesture[] All => gestures.Values.ToArray();

		/// <inheritdoc/>
		public IGesture RegisterGesture(string name, GestureElement[] elements)
		{
			if (gestures.TryGetValue(name, out _))
				throw new ArgumentException($"Gesture \"{name}\" already exists.", "name");

			RegisterOnMouseDataIfNecessary();

			Gesture gesture = new Gesture(name, elements);
			var result = gestures.GetOrAdd(name, gesture);
			if (gesture != result)
				gesture.Dispose();

			return result;
		}

		/// <inheritdoc/>
		public void UnregisterGesture(string name)
		{
			if (!gestures.TryRemove(name, out var oldGesture))
				throw new ArgumentException($"Gesture \"{name}\" does not exist.", "name");

			oldGesture.Dispose();
		}

		private void RegisterOnMouseDataIfNecessary()
		{
			if (subscribedToMouse)
				return;

			subscribedToMouse = true;
			mouseDevice = (Mouse?)devices.FindByName(StringResolver.GetString(-1889621022));
			mouseDevice.DataGenerated += OnPointerDevice_DataGenerated;
		}

		private void OnPointerDevice_DataGenerated(ISensor sensor, MouseInput mouseInput)
		{
			lock (lockObject)
			{
				if (mouseInput is MouseButtonInput buttonInput)
				{
					if (buttonInput.IsButtonDown)
					{
						mouseDown = true;
						OnPointerEvent(GestureElementType.Press, buttonInput.X, buttonInput.Y);
					}
					else
					{
						mouseDown = false;
						OnPointerEvent(GestureElementType.Release, buttonInput.X, buttonInput.Y);
					}
				}
				else if (mouseDown)
				{
					if (mouseInput is MouseMoveInput moveInput)
					{
						OnPointerEvent(GestureElementType.Drag, moveInput.X, moveInput.Y);
					}
				}
			}
		}

		private void OnPointerEvent(GestureElementType type, float x, float y)
		{
			foreach (Gesture gesture in gestures.Values)
				gesture.HandleGestureEvent(type, x, y);
		}
	}
}
