/*
 * Rebuilds the text of a UiText on the same object on every update from a list of UiTextData
 * entries. Each entry yields a string: either a translated localisation key, or a live value from
 * the local lead persona's progression, season, customisation, stats and unlock data, or from
 * season and division configuration. Normally each entry replaces its "[wildcard]" marker in the
 * text's own translation. With m_replace set, the first entry's string becomes the whole text.
 * Unlock counts and played time are cached and computed again after each _Open.
 */
using UnityEngine;
using Engine;
using Engine.UI;
using Engine.UiCommon;
using System.Text;

namespace UI
{
	//---------------------------------------------------------------------------
	[System.Serializable]
	public class UiTextData
	{
		/// <summary>
		/// Unity stores serialized enum fields by their numeric value, so inserting a member before
		/// existing ones would change what already configured entries display; adding members at
		/// the end keeps them stable.
		/// </summary>
		public enum EData
		{
			Xp = 0,
			Level,
			Prestige,
			LootBoxes,
			Coins,
			Trophies,
			Rank,
			Division,
			SeasonId,
			Title,
			PrivateMatchesPlayed,
			PublicMatchesPlayed,
			SpecialMatchesPlayed,
			SkirmishMatchesPlayed,
			Kills,
			Assists,
			Deaths,
			Items,
			ItemsTotal,
			XpToNextLevel,
			TimePlayed,
			DaysPlayed,
			HoursPlayed,
			MinutesPlayed,
			SecondsPlayed,
			HighestDivision,
			HighestTrophies,
			HighestRank,
			DivisionName,
			PreviousDivisionName,
			NextDivisionName,
			NextDivisionThreshold,
			PreviousDivisionThreshold,
			SeasonStartEndCountdown,
			SeasonNumber,
			NextDivisionPrize,
			LootBoxesHome,
		}

		//------------------------------------------------------------------
		public enum EType
		{
			/// <summary>
			/// Data reads the live value chosen by m_data; Localisation translates the key in
			/// m_localisation.
			/// </summary>
			Data = 0,
			Localisation,
		}

		//--------------------------------------------------------------------
		[SerializeField] public EData					m_data;
		/// <summary>
		/// Matched as "[name]" in the text's translation; it is not used when m_replace is set.
		/// </summary>
		[SerializeField] public string					m_wildcard						= string.Empty;
		[SerializeField] public EType					m_type							= EType.Localisation;
		[SerializeField] public string					m_localisation					= string.Empty;
	}
	
	//---------------------------------------------------------------------------
	[System.Serializable]
	public class UiTextDataArray : ExtendedArray<UiTextData>
	{
		//-----------------------------------------------------------------------
		public UiTextDataArray( int size ) : base( size ) {}
	}

	//---------------------------------------------------------------------------
	class UiTextDataExtractor : UiControl
	{
		// Do not replace text in the UiText (replace wildcards instead)
		[SerializeField] public bool						m_replace						= false;
		/// <summary>
		/// Entries are evaluated in order on every update; the array is empty by default.
		/// </summary>
		[SerializeField] private UiTextDataArray			m_textData						= new UiTextDataArray( 0 );
		/// <summary>
		/// Looked up on the same GameObject in Awake; if it is absent, _Update builds nothing.
		/// </summary>
		private UiText										m_text;
		private NumberFormatter 							m_numberFormatter				= new NumberFormatter();
		private Engine.UiCommon.TimeFormatter				m_timeFormatter					= new Engine.UiCommon.TimeFormatter();

		/// <summary>
		/// Played time split into units by CalculatePlayedTime and reused until the next _Open
		/// clears m_timeCalculated.
		/// </summary>
		private int											m_days							= 0;
		private int											m_hours							= 0;
		private int											m_minutes						= 0;
		private int											m_seconds						= 0;
		private bool										m_timeCalculated;

		/// <summary>
		/// Unlock counts are cached so the counting call runs once per open instead of every
		/// update.
		/// </summary>
		private int											m_items							= 0;
		private bool										m_itemsCalculated				= false;
		private bool										m_itemsTotalCalculated			= false;
		private int											m_itemsTotal					= 0;

		/// <summary>
		/// Static, so one buffer is shared by every extractor; each use sets Length to 0 before
		/// appending.
		/// </summary>
		private static StringBuilder						m_stringBuilder					= new StringBuilder( 64 );

		//-----------------------------------------------------------
		public override void Awake()
		{
			base.Awake();

			m_text = GetComponent<UiText>();
		}

		// --------------------------------------------------------------------
		public override void _Open()
		{
			base._Open();

			// Clearing the flags makes the cached counts and played time refresh each time the
			// control opens.
			m_itemsCalculated = false;
			m_itemsTotalCalculated = false;
			m_timeCalculated = false;
		}

		//-----------------------------------------------------------
		public override void _Update() 
		{
			base._Update();

			if(m_text)
			{
				string result = string.Empty;

				// Read the text from the text box
				if( !m_replace )
				{
					// Wildcards are replaced inside the current translation of the text; with
					// m_replace the result starts empty instead.
					result = m_text.GetTranslation();
				}

				// Evaluate all our data tags
				int loopCount = m_textData.Length;
				// In replace mode only the first entry is evaluated, because each entry would
				// overwrite the whole result anyway.
				if(m_replace && loopCount>1)
				{
					loopCount = 1;
				}

				//	Collect any calculations here
				for( int i = 0; i < loopCount; i++ )
				{
					// Stays empty when the value is unavailable, for example with no local lead
					// persona or a failed division lookup, so the wildcard is then replaced with
					// nothing.
					string t = string.Empty;
					switch( m_textData[i].m_type )
					{
						case UiTextData.EType.Localisation:
						{
							// Translated on every update rather than once.
							t = Localisation.GetTranslation( m_textData[i].m_localisation );
						}
						break;

						case UiTextData.EType.Data:
						{
							// Every Data entry reads from the local lead persona; the five DAOs
							// and the division asset are fetched for each such entry.
							Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
							if( persona != null )
							{
								Player.DAOPlayerProgression   daoPlayerProgression = persona.GetDAO<Player.DAOPlayerProgression>();
								Player.DAOPlayerSeason        daoPlayerSeason = persona.GetDAO<Player.DAOPlayerSeason>();
								Player.DAOPlayerCustomisation daoPlayerCustomisation = persona.GetDAO<Player.DAOPlayerCustomisation>();
								Player.DAOPlayerStats	      daoPlayerStats = persona.GetDAO<Player.DAOPlayerStats>();
								Player.DAOPlayerUnlocks       daoPlayerUnlocks = persona.GetDAO<Player.DAOPlayerUnlocks>();
								DivisionProperties			  divisionProperties = GameAssetSystem.GetAsset<DivisionProperties>();

								switch( m_textData[i].m_data )
								{
									case UiTextData.EData.Level:
									{ t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerProgression.Level.ToString()); }
									break;
									case UiTextData.EData.Prestige:
									{ t = m_numberFormatter.SplitNumberByThreeDigits( daoPlayerProgression.Prestige.ToString() ); } 
									break;
									case UiTextData.EData.Xp:
									{ t = m_numberFormatter.SplitNumberByThreeDigits( daoPlayerProgression.XP.ToString() ); } 
									break;
									case UiTextData.EData.LootBoxes:
									{ t = daoPlayerProgression.Boxes.ToString(); }
									break;
									// The home display caps at 99: 100 boxes shows "99+", while 99
									// shows "99".
									case UiTextData.EData.LootBoxesHome:
										{ if ((int)daoPlayerProgression.Boxes > 99) { t = "99+"; } else { t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerProgression.Boxes.ToString()); } }
									break;
									// Coins shows the Duplicates value, capped so that 1000000
									// shows "999 999+", while 999999 is shown with grouped digits.
									case UiTextData.EData.Coins:
										{ if ((int)daoPlayerProgression.Duplicates > 999999) { t = "999 999+"; } else { t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerProgression.Duplicates.ToString()); } }
									break;
									// This overload takes the int directly rather than a string.
									case UiTextData.EData.Trophies:
									{ t = m_numberFormatter.SplitNumberByThreeDigits( (int)daoPlayerSeason.Trophies ); }
									break;
									// Adds 1 to the stored rank, so a stored 0 is shown as "1";
									// HighestRank below does the same but without digit grouping.
									case UiTextData.EData.Rank:
									{ t = m_numberFormatter.SplitNumberByThreeDigits((daoPlayerSeason.Rank + 1).ToString()); } 
									break;
									case UiTextData.EData.Division:
									{ t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerSeason.Division.ToString()); }
									break;
									case UiTextData.EData.SeasonId:
									{ t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerSeason.PlayerSeasonID.ToString()); }
									break;
									case UiTextData.EData.Title:
									{ t = Localisation.GetTranslation(daoPlayerCustomisation.GetTitleLoctag()); }
									break;
									case UiTextData.EData.PublicMatchesPlayed:
									{
										// Read all online modes but not private matches
										int publicMatchesPlayed = daoPlayerStats.EventsPlayedPerMode[(int)Gameplay.ELobbyType.Ranked] +
																  daoPlayerStats.EventsPlayedPerMode[(int)Gameplay.ELobbyType.Quick] -
																  daoPlayerStats.PrivateEventsPlayed;

										// Clamps negatives: 10 ranked plus 5 quick minus 20
										// private gives -5, which is shown as 0.
										publicMatchesPlayed = System.Math.Max(0, publicMatchesPlayed);
										t = m_numberFormatter.SplitNumberByThreeDigits(publicMatchesPlayed.ToString());
									}
									break;

									case UiTextData.EData.PrivateMatchesPlayed:
									{ t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerStats.PrivateEventsPlayed.ToString()); }
									break;
								
									case UiTextData.EData.SpecialMatchesPlayed:									
									{ t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerStats.EventsPlayedPerMode[(int)Gameplay.ELobbyType.Event].ToString()); }
									break;

									case UiTextData.EData.SkirmishMatchesPlayed:
									{ t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerStats.EventsPlayedPerMode[(int)Gameplay.ELobbyType.Local].ToString()); }
									break;

									case UiTextData.EData.Kills:
									{ t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerStats.NumberOfKills.ToString()); }
									break;
									case UiTextData.EData.Assists:
									{ t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerStats.NumberOfAssists.ToString()); }
									break;
									case UiTextData.EData.Deaths:
									{ t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerStats.NumberOfDeaths.ToString()); }
									break;
									case UiTextData.EData.Items:
									{ 
										if (m_itemsCalculated == false)
										{
											// Owned and total unlock counts use separate flags and
											// fields, so each is computed once per open,
											// independently of the other.
											m_items = daoPlayerUnlocks.ComputeNumberOfAvailableUnlocks(Player.DAOPlayerUnlocks.CountingType.PlayerBioOwned, null); 
											m_itemsCalculated = true;
										}
										
										t = m_numberFormatter.SplitNumberByThreeDigits(m_items.ToString());
									}
									break;
									case UiTextData.EData.ItemsTotal:
									{ 
										if (m_itemsTotalCalculated == false)
										{
											m_itemsTotal = daoPlayerUnlocks.ComputeNumberOfAvailableUnlocks(Player.DAOPlayerUnlocks.CountingType.PlayerBioTotal, null); 
											m_itemsTotalCalculated = true;
										}
										
										t = m_numberFormatter.SplitNumberByThreeDigits(m_itemsTotal.ToString());
									}
									break;
									case UiTextData.EData.XpToNextLevel:
									{ t = m_numberFormatter.SplitNumberByThreeDigits (Gameplay.Progression.ProgressionSystem.Instance().CalculateXPtoLevelFromXP((int)daoPlayerProgression.Level, (int)daoPlayerProgression.XP).ToString()); }
									break;
									case UiTextData.EData.TimePlayed:
									{ t = "0"; }
									break;
									case UiTextData.EData.DaysPlayed:
									{
										//calculate how long has been playing for
										if (m_timeCalculated == false)
										{
											CalculatePlayedTime(daoPlayerStats);
										}
										// Days are grouped by three digits and not padded, while
										// hours, minutes and seconds are padded to two digits, so
										// 1 hour shows "01".
										t = m_numberFormatter.SplitNumberByThreeDigits(m_days.ToString("0")); }
									break;
									case UiTextData.EData.HoursPlayed:
									{
										//calculate how long has been playing for
										if ( m_timeCalculated == false)
										{
											CalculatePlayedTime(daoPlayerStats);
										}
										t = m_hours.ToString("00") ; }
									break;
									case UiTextData.EData.MinutesPlayed:
									{
										//calculate how long has been playing for
										if ( m_timeCalculated == false)
										{
											CalculatePlayedTime(daoPlayerStats);
										}
										t = m_minutes.ToString("00"); }
									break;
									case UiTextData.EData.SecondsPlayed:
									{
										//calculate how long has been playing for
										if ( m_timeCalculated == false)
										{
											CalculatePlayedTime(daoPlayerStats);
										}
										t = m_seconds.ToString("00"); }
									break;
									case UiTextData.EData.HighestDivision:
									{
										DivisionElement divisionElement;
										// Looks up the division in the stats' HighestDivision by
										// id and translates its name.
										if (divisionProperties.GetDivisionElement(daoPlayerStats.HighestDivision, out divisionElement))
										{
											t = Localisation.GetTranslation(divisionElement.LngTag);
										}
									}
									break;
									case UiTextData.EData.HighestTrophies:
									{ t = m_numberFormatter.SplitNumberByThreeDigits(daoPlayerStats.HighestTrophies.ToString()); } 
									break;
									case UiTextData.EData.HighestRank:
									{ t = (daoPlayerStats.HighestRank + 1).ToString(); }
									break;
									case UiTextData.EData.DivisionName:
									{ 
										DivisionElement divisionElement;
										if (divisionProperties.GetDivisionElement(daoPlayerSeason.Division, out divisionElement))
										{
											t = Localisation.GetTranslation(divisionElement.LngTag);
										}
									}
									break;
									case UiTextData.EData.NextDivisionName:
									{
										DivisionElement divisionElement;
										// Looks up the neighbouring division by id; when the
										// lookup reports no element, the text stays empty.
										if (divisionProperties.GetDivisionElement(daoPlayerSeason.Division+1, out divisionElement))
										{
											t = Localisation.GetTranslation(divisionElement.LngTag);
										}
									}
									 break;
									case UiTextData.EData.PreviousDivisionName:
									{
										DivisionElement divisionElement;
										if (divisionProperties.GetDivisionElement(daoPlayerSeason.Division-1, out divisionElement))
										{
											t = Localisation.GetTranslation(divisionElement.LngTag);
										}
									}
									 break;
									case UiTextData.EData.NextDivisionThreshold:
									{
										int division = daoPlayerSeason.Division;
										// A threshold is shown only when a next band exists; with
										// 5 bands and division 4, 5 < 5 fails and the text stays
										// empty.
										if(division+1 < Gameplay.Progression.ProgressionSystem.Instance().ConfigurationData.DivisionBands.Entries.Count)
										{
											t = m_numberFormatter.SplitNumberByThreeDigits(Gameplay.Progression.ProgressionSystem.Instance().ConfigurationData.DivisionBands.Entries[division+1].MinPoints.ToString());
										}
									}
									break;
									case UiTextData.EData.PreviousDivisionThreshold:
									{
										int division = daoPlayerSeason.Division;
										// Shows the current band's RelegationMinPoints; a negative
										// division leaves the text empty.
										if(division >= 0 )
										{
											t = m_numberFormatter.SplitNumberByThreeDigits(Gameplay.Progression.ProgressionSystem.Instance().ConfigurationData.DivisionBands.Entries[division].RelegationMinPoints.ToString());
										}
									}
									break;
									case UiTextData.EData.SeasonStartEndCountdown:
									{
										string strTime = string.Empty;

										// Clears the shared builder before building this entry's
										// string.
										m_stringBuilder.Length = 0;
										// While a season is active, the countdown runs to its end;
										// otherwise it runs to GetInactiveSeasonEnd. The formatted
										// time replaces "[time]" in the translated template.
										if (UI.UiServer.Instance().IsSeasonActive())
										{
											//display time left
											System.DateTime seasonEnd = UI.UiServer.Instance().GetActiveSeasonEnd();
											m_timeFormatter.CalculateTimeDifferenceAccuracyMinutes(seasonEnd, out strTime);
											
											m_stringBuilder.Append( Localisation.GetTranslation("lng_season_ends_in") );
											m_stringBuilder.Replace( "[time]", strTime );
										}
										else
										{
											System.DateTime nextStart = UI.UiServer.Instance().GetInactiveSeasonEnd();
											m_timeFormatter.CalculateTimeDifferenceAccuracyMinutes(nextStart, out strTime);
											
											m_stringBuilder.Append( Localisation.GetTranslation("lng_season_next_start") );
											m_stringBuilder.Replace( "[time]", strTime );
										}


										t = m_stringBuilder.ToString();
									}
									break;
									case UiTextData.EData.SeasonNumber:
									{
										m_stringBuilder.Length = 0;

										m_stringBuilder.Append( Localisation.GetTranslation("lng_global_leaderboard_subtitle") );										
										// The display season id, grouped by three digits, replaces
										// "[x]" in the translated subtitle.
										m_stringBuilder.Replace( "[x]", m_numberFormatter.SplitNumberByThreeDigits(UiServer.Instance().GetSeasonIdForDisplay().ToString() ) );

										t = m_stringBuilder.ToString();
									}
									break;

									case UiTextData.EData.NextDivisionPrize:
									{
										int division = daoPlayerSeason.Division;
										// The bound is checked against the band count, and the
										// shown value is the next division's raw prize code, not a
										// translated name.
										if (division + 1 < Gameplay.Progression.ProgressionSystem.Instance().ConfigurationData.DivisionBands.Entries.Count)
										{
											t = Gameplay.Progression.ProgressionSystem.Instance().ConfigurationData.DivisionPrizes.Entries[division+1].PrizeCode;
										}
									}
									break;
								}
							}
						}
						break;
					}

					// Append the result
					if( !m_replace )
					{
						// Builds the "[wildcard]" marker and replaces every occurrence of it in
						// the result; if the marker is not in the text, the result is unchanged.
						m_stringBuilder.Length = 0;
						m_stringBuilder.AppendFormat ("[{0}]", m_textData[i].m_wildcard);
						result = result.Replace (m_stringBuilder.ToString (), t);
					}
					else
					{
						result = t;
					}
				}

				// Written on every update, so the text follows live values without an explicit
				// refresh.
				m_text.SetTranslation(result, true);
			}
		}

		//---------------------------------------------------------------------
		public void CalculatePlayedTime( Player.DAOPlayerStats daoPlayerStats )
		{
			// Splits TimePlayedInSeconds into whole days, hours, minutes and seconds by removing
			// each larger unit first. For example, 90061 seconds gives 1 day, 1 hour, 1 minute and
			// 1 second. Setting m_timeCalculated lets the four time cases compute this once per
			// open.
			int dayLengthInSeconds = 60*60*24;
			int hourLengthInSeconds = 60*60;
			int minuteLengthInSeconds = 60;

			m_days = (int) (daoPlayerStats.TimePlayedInSeconds / dayLengthInSeconds);
			m_hours = (int) ((daoPlayerStats.TimePlayedInSeconds - (m_days*dayLengthInSeconds))/hourLengthInSeconds);
			m_minutes = (int) ((daoPlayerStats.TimePlayedInSeconds - (m_days*dayLengthInSeconds+m_hours*hourLengthInSeconds))/minuteLengthInSeconds);
			m_seconds = (int) (daoPlayerStats.TimePlayedInSeconds - (m_days*dayLengthInSeconds+m_hours*hourLengthInSeconds+m_minutes*minuteLengthInSeconds));
	
			m_timeCalculated = true;
		}
	}
}
