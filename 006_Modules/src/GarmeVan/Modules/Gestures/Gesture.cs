using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Gestures;
using System;

namespace GarmeVan.Modules.Gestures
{
	public class Gesture : RPCLifeTimeAwareInstance, IGesture
	{
		private int nextElement;
		private readonly string name;
		private readonly GestureElement[] elements;

		public Gesture(string name, GestureElement[] elements)
		{
			this.name = name;

			elements[0].Type = GestureElementType.Press;
			if (elements.Length > 1)
				if (elements[elements.Length - 1].Type == GestureElementType.Drag)
					elements[elements.Length - 1].Type = GestureElementType.Release;

			this.elements = elements;
		}

		/// <inheritdoc/>
		public string Name => name;

		/// <inheritdoc/>
		public event GestureTriggeredEventHandler? Triggered;

		/// <inheritdoc/>
		public GestureElement[] Elements => elements;

		/// <inheritdoc/>
		public void HandleGestureEvent(GestureElementType type, float x, float y)
		{
			GestureElement currentElement = Elements[nextElement];

			bool insideRadius = IsInsideRadius(x, y, currentElement);

			if ((currentElement.Type != GestureElementType.Drag && type == GestureElementType.Drag))
				return;
			if ((currentElement.Type == GestureElementType.Drag && type == GestureElementType.Drag && !insideRadius))
				return;

			if (!(currentElement.Type == GestureElementType.Press && type != GestureElementType.Press))
			{
				if (insideRadius && currentElement.Type == type)
					nextElement++;
				else
					nextElement = 0;
			}

			if (nextElement < Elements.Length)
				return;

			nextElement = 0;

			Triggered?.Invoke(this);
		}

		private bool IsInsideRadius(float x, float y, GestureElement element)
		{
			double xDiff = element.Point.ToPixels(false).X - x;
			double yDiff = element.Point.ToPixels(false).Y - y;
			double dist = (xDiff * xDiff) + (yDiff * yDiff);

			Unit2D radius = new Unit2D(element.Radius, element.Radius, element.UnitModeForRadius, element.Point.MonitorReference)
				.ToPixels(true);
			return dist <= Math.Max(radius.X, radius.Y) * Math.Max(radius.X, radius.Y);
		}
	}
}
