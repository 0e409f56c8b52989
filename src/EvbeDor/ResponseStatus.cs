/*
 * Holds a status code, message and time value; the parameterless constructor starts the code at
 * UNKNOWN.
 */
namespace EvbeDor{
	public class ResponseStatus{
		public StatusCode status_no;
		public string status_message;
		public double time;

		public ResponseStatus(){
			status_no = StatusCode.UNKNOWN;
		}

		public ResponseStatus( StatusCode code , string msg){
			this.status_no = code;
			this.status_message = msg;
		}
	}
}
