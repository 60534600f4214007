using System;
using System.Linq;

//using the Entity frame work for C#
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

// For easier accessibility we are going to make the namespace be a folder up.
namespace CyreTo.Tooling.DBContexts
{
	// Set the table the class corrosponds too.
	[System.ComponentModel.DataAnnotations.Schema.Table ("ADDRESSES")]
	/// <summary>
	/// The class is a direct one to one mapping to the ADSDRESSES database table
	/// </summary>
	public class ADDRESSES
	{
		/// <summary>
		/// Set database MACID column as the key
		/// </summary>
		[Key]
		public int MACID { get; set; }
		public string MACSTRING { get; set; }
		public DateTime ALLOCDATE { get; set; }
		public string NOTE { get; set; }
		public int SERIALNUM { get; set; }
	}

	/// <summary>
	/// Allocates MAC addresses and serial numbers in sequence; each pool of serial numbers is
	/// identified by a note.
	/// </summary>
	public class MacContext : DbContext
	{
		/// <summary>
		/// This string determines what all the MAC address will have in common
		/// For example, 00:1C:65:0A:00:CC -> 0A:00,CC is the uique identifier when requesting.
		/// </summary>
		private readonly string MacPrefix = "00:1C:65:";


		/// <summary>
		/// Pull the ADDRESS table from schema.
		/// </summary>
		public virtual DbSet<ADDRESSES> AddressesTbl { get; set; }

		/// <summary>
		/// Get The next Mac Address based on a note. The note identifies the address pool.
		/// </summary>
		/// <param name="note"></param>
		/// <returns></returns>
		public ADDRESSES GetNextAddress (string note)
		{
			// Last throws InvalidOperationException if the note has no rows, so each pool needs at
			// least one existing entry.
			int curSerialNumber = AddressesTbl.Where (x => x.NOTE == note).OrderBy (x => x.SERIALNUM).Last ().SERIALNUM + 1;
			// MAC ids share one sequence across all notes; for example, a highest MACID of
			// 0x0A00CB gives 0x0A00CC, which becomes 00:1C:65:0A:00:CC.
			int curMacId = AddressesTbl.OrderBy (x => x.MACID).Last ().MACID + 1;
			// X6 keeps exactly six hex digits only up to 0xFFFFFF; a larger id gives more digits,
			// and the last ones are dropped from the address.
			string hexstr = curMacId.ToString ("X6");
			string curMac = MacPrefix + hexstr.Substring (0, 2) + ":" + hexstr.Substring (2, 2) + ":" + hexstr.Substring (4, 2);
			return new ADDRESSES
			{
				MACID = curMacId,
				ALLOCDATE = System.DateTime.Now,
				MACSTRING = curMac,
				NOTE = note,
				SERIALNUM = curSerialNumber
			};
		}

		/// <summary>
		/// Returns true if a Mac Address exists with same serial number and same note
		/// </summary>
		/// <param name="address"></param>
		/// <param name="serial"></param>
		/// <param name="note"></param>
		/// <returns></returns>
		public bool TryGetAddress (out ADDRESSES address, int serial, string note)
		{
			try
			{
				// Single throws when there is no match and also when there are several, so a
				// duplicated serial and note also returns false.
				address = AddressesTbl.Single (x => (x.SERIALNUM == serial) && (x.NOTE == note));
				return true;
			}
			catch (InvalidOperationException)
			{
				address = null;
				return false;
			}
		}

		/// <summary>
		/// Checks a provided address to see if it is a valid address to be added onto the table.
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public bool IsAbleToClaim (ADDRESSES address)
		{
			if (address == null)
				throw new ArgumentNullException (nameof (address));
			var next = GetNextAddress (address.NOTE);
			// An address can only be claimed if it still equals the next one computed now, so one
			// allocated earlier is refused once another has been committed.
			return (next.SERIALNUM == address.SERIALNUM) &&
				(next.MACID == address.MACID) &&
				(next.MACSTRING == address.MACSTRING);
		}

		/// <summary>
		/// Adds a ADDRESS type object on to the database, saves the database.
		/// </summary>
		/// <param name="address"></param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		public void CommitAddress (ADDRESSES address)
		{
			if (address == null)
				throw new ArgumentNullException (nameof (address));

			// The check and the insert are separate queries, so two callers can both pass the
			// check before either one saves.
			if (IsAbleToClaim (address))
			{
				AddressesTbl.Add (address);
				SaveChanges ();
			}
			else
			{
				throw new InvalidOperationException ("Cannot commit address since it is not the next available one");
			}
		}
		
		/// <summary>
		/// The parent protocted function we are overriding to provide our own implementation
		/// </summary>
		/// <param name="optionsBuilder"></param>
		protected override void OnConfiguring (DbContextOptionsBuilder optionsBuilder)
		{
			optionsBuilder.UseMySQL (Environment.GetEnvironmentVariable ("CYRETO_MAC_DB") ?? "server=192.168.1.90;database=MAC;user=mac;password=<password>;SslMode=Required");
		}
	}
}
