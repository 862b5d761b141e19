/*
 * Callback signature that receives only a RequestStatus.Status value and no feature set.
 */
using CCTalk.Commands.SmartHopper;

namespace CCTalk.FeatureSets {
	public delegate void StatusEventHandler(RequestStatus.Status status);
}
