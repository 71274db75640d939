namespace LanraNia.Expenses.Storage
{
	public sealed class Localization
	{
		public Localization()
		{
		}
		/// <summary>
		/// Load localized resources
		/// </summary>
		public void Load(){
		}
		
		/// <summary>
		/// Return localized string for the id passed
		/// </summary>
		/// <param name="_id">string id</param>
		/// <returns>localized string</returns>
		public string GetString(string _id){
			// Returns the ID unchanged, so callers show the ID text itself.
			return _id;
		}
		
		/// <summary>
		/// Returns lists with keys (abc) to go with each keyboard button
		/// </summary>
		public string[] GetKeysAbc(){
			// Entry N holds the characters for keyboard button N, and " " marks a space button.
			// Both layouts hold 80 entries, so one set of buttons fits either.
			string[] keys = 
					{"ab","cd","e","fg","h","i","jk","l","m","n",
					 "o","pq","r","s","t"," ","u","v","wx","yz",
					 "AB","CD","E","FG","H","I","JK","L","M","N",
					 "O","PQ","R","S","T"," ","U","V","WX","YZ",
					 "1","2","3","4","5","6","7","8","9","0",
					 "(",")",",",".","&"," ","@","!","?","-",
					 "\\",":",";","#","%","/","*","+","<",">",
					 "'","=",
					 "àáä","èé","ç"," ",
					 "òó","ùúü","æ","ø"};
			return keys;
		}
		
		/// <summary>
		/// Returns lists with keys (qwerty) to go with each keyboard button
		/// </summary>
		public string[] GetKeysQwerty(){
			// Same order of button groups as GetKeysAbc, with letters in typewriter order. Here
			// "'" and "-" swap places.
			string[] keys = 
					{"qw","e","r","t","yu","i","o","p",
					 "a","s","d","fg","h","jk","l"," ","zx","c","vb","nm",
					 "QW","E","R","T","YU","I","O","P",
					 "A","S","D","FG","H","JK","L"," ","ZX","C","VB","NM",
					 "1","2","3","4","5","6","7","8","9","0",
					 "(",")",",",".","&", " ","@","!","?","'",
					 "\\",":",";","#","%","/","*","+","<",">",
					 "-","=",
					 "àáä","èé","ç"," ",
					 "òó","ùúü","æ","ø"};
			return keys;
		}

	}
}
