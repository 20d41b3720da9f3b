/*
 * Turns kill events into pooled KillFeedMessage notifications that name a victim and an aggressor
 * entrant. ParseEvent handles only Kill events. ParseKillEvent takes the victim from the targeted
 * vehicle and the aggressor from the owner of the event's Self, and leaves the text empty.
 */
using GameDesign;
using UnityEngine;


namespace UI
{
	public class KillFeedNotificationSystem : NotificationSystem
	{
		protected class KillFeedMessageFormatter : MessageFormatter
		{
			private GDObjectPool<KillFeedMessage> m_killFeedMessagePool = new GDObjectPool<KillFeedMessage>(5);

			public override NotificationMessage ParseEvent( ref GDEventData eventData )
			{
				NotificationMessage notification = null;
				switch(eventData.Type)
				{
					case GDEventType.Kill:
					{
						notification = ParseKillEvent(ref eventData);
						break;
					}
					default : 
						// Other event types go to the base formatter; notification stays null, so
						// this method returns null for them.
						base.ParseEvent( ref eventData );
						break;
				}
				return notification;
			}
			// Parse an eventData
			private NotificationMessage ParseKillEvent(ref GDEventData eventData)
			{
				// Local allocations
				m_textBuilder.Length	= 0;
				KillFeedMessage killFeedMessage = m_killFeedMessagePool.GetAvailableObject();

				if (killFeedMessage == null)
				{
					m_killFeedMessagePool.Add(new KillFeedMessage());
					killFeedMessage = m_killFeedMessagePool.GetAvailableObject();
				}
				
				if(eventData.Context.CurrentTarget != null)
				{
					// A victim is found only when the target is a vehicle; that vehicle's Entrant
					// becomes the victim.
					GDVehicleObject vehicle = eventData.Context.CurrentTarget as GDVehicleObject;
					if(vehicle != null)
					{
						killFeedMessage.Victim = vehicle.Entrant;
					}
				}
				
				if( killFeedMessage.Victim != null &&  eventData.Context.Self != null )
				{
					GDEntrantObject aggressor	= eventData.Context.Self.Context.Owner;
					// When the owner is the victim itself, Aggressor is not assigned here.
					if( aggressor != killFeedMessage.Victim )
					{
						killFeedMessage.Aggressor = aggressor;
					}
				}
				
				// Validity depends only on having a victim. Nothing is appended after the clear,
				// so the message text is empty.
				killFeedMessage.Valid			= killFeedMessage.Victim != null;
				killFeedMessage.MessageVisible	= killFeedMessage.Valid;
				killFeedMessage.Message		= m_textBuilder.ToString();
				return killFeedMessage;
			}
		}

		protected override MessageFormatter GetmessageFormatter()
		{
			return new KillFeedMessageFormatter();
		}
	}
}
