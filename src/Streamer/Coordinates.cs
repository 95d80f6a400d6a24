/*
 * Stores a longitude/latitude pair; the setters clamp longitude to [-180, 180] and latitude to
 * [-90, 90].
 */
namespace Streamer{
	public struct Coordinates{
		private float _lng;
		public float lng{
			set{
				if(value < -180f) _lng = -180f;
				else if(value > 180f) _lng = 180f;
				else _lng = value;
			}
			get{ 
				return _lng;
			}	
		}

		private float _lat;
		public float lat{
			set{
				if(value < -90f) _lat = -90f;
				else if(value > 90f) _lat = 90f;
				else _lat = value;
			}
			get{ 
				return _lat;
			}	
		}

		/// <summary>
		/// Assigns the fields directly, skipping the setters' clamping.
		/// </summary>
		public Coordinates(float lng, float lat){
			_lng = lng;
			_lat = lat;
		}
	}
}
