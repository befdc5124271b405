/*
 * Reads attributes attached to enum members and turns an enum type into a cached list of
 * EpH_CustomPodatak rows, which is bound to a ComboBox by ID and Naziv. It also keeps one static
 * deep-copy backup of a DataGridView data source, and checks a document status string against
 * allowed or forbidden EpH_SeopStatus lists. The enum extensions feed the combo helper: BuildList
 * asks each member for its lexeme id and text, and the fill methods copy, sort or filter that
 * cached list before binding. The backup manager stores its copy in static fields shared by every
 * grid, so a Restore applies whatever the last Backup stored. The status checks return a flag plus
 * a message text taken from fixed message ids.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.ComponentModel;
using System.Reflection;

namespace BibliotekaKlasa
{
    #region EpH_EnumCombo pomocne klase
    /// <summary>
    /// Proširenja za čitanje atributa ukačenih na vrednosti enuma
    /// </summary>
    public static class EpH_EnumExtensions
    {
        /// <summary>
        /// Vraća ID leksema koji je ukačen na vrednosti enuma
        /// </summary>
        public static int EpH_GetLeksemaId(this Enum value)
        {
            // A null Enum reference yields 0, the same result as a member without an
            // EpH_LeksemaIdAttribute, so callers cannot tell the two cases apart.
            if (value == null)
                return 0;

            Type type = value.GetType();
            // Enum.GetName returns null for a value that matches no declared member, such as a
            // flag combination or a cast number, so such values also give 0.
            string name = Enum.GetName(type, value);
            if (name == null)
                return 0;

            FieldInfo field = type.GetField(name);
            if (field == null)
                return 0;

            object[] attrs = field.GetCustomAttributes(typeof(EpH_LeksemaIdAttribute), false);
            if (attrs != null && attrs.Length > 0)
                return ((EpH_LeksemaIdAttribute)attrs[0]).Id;

            return 0;
        }

        /// <summary>
        /// Vraća Tekst leksema koji je ukačen na vrednosti enuma
        /// </summary>
        public static string EpH_GetTextLekseme(this Enum value)
        {
            // Uses the same lookup as EpH_GetLeksemaId but returns the empty string on every miss.
            // On a hit it passes the id to Class1.EpH_GetTekstLekseme for the text.
            if (value == null)
                return "";

            Type type = value.GetType();
            string name = Enum.GetName(type, value);
            if (name == null)
                return "";

            FieldInfo field = type.GetField(name);
            if (field == null)
                return "";

            object[] attrs = field.GetCustomAttributes(typeof(EpH_LeksemaIdAttribute), false);
            if (attrs != null && attrs.Length > 0)
                return Class1.EpH_GetTekstLekseme(((EpH_LeksemaIdAttribute)attrs[0]).Id);

            return "";
        }

        /// <summary>
        /// Vraća atribut tipa T koji je ukačen na vrednosti enuma
        /// </summary>
        public static T EpH_GetAttribute<T>(this Enum value) where T : Attribute
        {
            // Generic form of the two lookups above. It returns the first attribute of type T on
            // the member's field, or null for a null value, an undeclared value or a member
            // without that attribute.
            if (value == null)
                return null;

            Type type = value.GetType();
            string name = Enum.GetName(type, value);
            if (name == null)
                return null;

            FieldInfo field = type.GetField(name);
            if (field == null)
                return null;

            object[] attrs = field.GetCustomAttributes(typeof(T), false);
            if (attrs != null && attrs.Length > 0)
                return (T)attrs[0];

            return null;
        }
    }



    /// <summary>
    /// Pomoćna klasa za punjenje kombo kontrola vrednostima enuma
    /// Keš listi po tipu enuma se koristi za optimizaciju
    /// </summary>
    public static class EpH_EnumComboHelper
    {
        /// <summary>
        /// Guards inserts into _cache. The cache keeps one list per enum type for the life of the
        /// process and is never cleared, so lexeme text read at first use appears in every later
        /// combo.
        /// </summary>
        private static readonly object _cacheLock = new object();
        private static readonly Dictionary<Type, List<EpH_CustomPodatak>> _cache = new Dictionary<Type, List<EpH_CustomPodatak>>();

        /// <summary>
        /// Puni kombo sa svim enum vrednostima
        /// </summary>
        public static void EpH_FillComboFromEnum<T>(ComboBox cmb, bool addEmptyRow)
        {
            EpH_FillComboFromEnum<T>(cmb, false, addEmptyRow, false);
        }

        /// <summary>
        /// Puni kombo sa svim enum vrednostima
        /// </summary>
        public static void EpH_FillComboFromEnum<T>(ComboBox cmb)
        {
            // Defaults: members with value 0 left out, an empty row on top, and the value order
            // that Enum.GetValues gives.
            EpH_FillComboFromEnum<T>(cmb, false, true, false);
        }

        /// <summary>
        /// Puni kombo sa svim enum vrednostima
        /// </summary>
        public static void EpH_FillComboFromEnum<T>(ComboBox cmb, bool includeNone, bool addEmptyRow, bool sortByNaziv)
        {
            Type enumType = typeof(T);
            if (!enumType.IsEnum) throw new ArgumentException("T mora biti enum");
            if (cmb == null) throw new ArgumentNullException("cmb");

            // GetList already returns a new list, and CopyList also creates new items, so the
            // combo is bound to objects that are not the cached ones. Example: for an enum None =
            // 0, A = 1, B = 2 with includeNone false and addEmptyRow true, the bound list is (0,
            // ""), (1, A), (2, B).
            List<EpH_CustomPodatak> baseList = GetList(enumType, includeNone);
            List<EpH_CustomPodatak> itemsCopy = CopyList(baseList);
            if (sortByNaziv) SortByNaziv(itemsCopy);
            // The empty row is inserted after sorting, so it always stays first.
            if (addEmptyRow) InsertEmpty(itemsCopy);

            // Items expose Naziv as the shown text and ID as SelectedValue, which EpH_GetEnumValue
            // later converts back to the enum.
            cmb.DataSource = itemsCopy;
            cmb.DisplayMember = "Naziv";
            cmb.ValueMember = "ID";
        }


        /// <summary>
        /// Vraća enum vrednost selektovanu u kombu
        /// </summary>
        public static T EpH_GetEnumValue<T>(ComboBox cmb)
        {
            Type enumType = typeof(T);
            if (!enumType.IsEnum) throw new ArgumentException("T mora biti enum");
            if (cmb == null) throw new ArgumentNullException("cmb");

            // SelectedValue is the ID of the selected item. Null maps to default(T), the enum
            // value 0, which the empty row and a None member share. Enum.ToObject accepts any
            // integer, so an ID with no matching member still yields a value.
            object val = cmb.SelectedValue;
            if (val == null) return default(T);
            return (T)Enum.ToObject(enumType, val);
        }



        /// <summary>
        /// Postavlja selektovani item prema enum vrednosti
        /// </summary>
        public static void EpH_SetEnumValueFast<T>(ComboBox cmb, T value)
        {
            // Convert.ToInt32 throws OverflowException for enums whose value does not fit in int.
            // If no item has this id, the current selection is left unchanged.
            int id = Convert.ToInt32(value);

            // Iterates cmb.Items casting to EpH_CustomPodatak, so any other item type throws
            // InvalidCastException.
            foreach (EpH_CustomPodatak item in cmb.Items)
            {
                if (item.ID == id)
                {
                    cmb.SelectedItem = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Postavlja selektovani item na None ili Prazno
        /// </summary>
        public static void EpH_SelectNoneOrEmpty(ComboBox cmb)
        {
            // Prefers the enum's own zero member (ID 0 with a name) and returns at once. The
            // nameless row from InsertEmpty is only remembered as a fallback. If neither exists,
            // the selection does not change.
            EpH_CustomPodatak emptyItem = null;
            
            foreach (EpH_CustomPodatak item in cmb.Items)
            {
                if (item.ID == 0 && !string.IsNullOrEmpty(item.Naziv))
                {
                    cmb.SelectedItem = item;
                    return;
                }
                else if (item.ID == 0 && string.IsNullOrEmpty(item.Naziv))
                {
                    emptyItem = item;
                }
            }
            
            if (emptyItem != null)
            {
                cmb.SelectedItem = emptyItem;
            }
        }



        /// <summary>
        /// Puni kombo dozvoljenim enum vrednostima
        /// </summary>
        public static void EpH_FillComboFromEnumFiltered<T>(ComboBox cmb, List<int> allowedIds)
        {
            EpH_FillComboFromEnumFiltered<T>(cmb, allowedIds, false);
        }

        /// <summary>
        /// Puni kombo dozvoljenim enum vrednostima
        /// </summary>
        public static void EpH_FillComboFromEnumFiltered<T>(ComboBox cmb, List<int> allowedIds, bool addEmptyRow)
        {
            // Unlike EpH_FillComboFromEnum, this overload throws a plain Exception for a non-enum
            // T.
            Type enumType = typeof(T);
            if (!enumType.IsEnum)
                throw new Exception("T mora biti enum");

            // Uzima iz postojeće keš liste
            List<EpH_CustomPodatak> cached = GetList(enumType, false); // false = bez NONE

            List<EpH_CustomPodatak> items = new List<EpH_CustomPodatak>();
            if (addEmptyRow) InsertEmpty(items);

            // Members keep the cached value order, not the order of allowedIds. Ids that match no
            // member are ignored. A member with value 0 is never listed, because GetList drops it,
            // even if 0 is allowed.
            foreach (EpH_CustomPodatak it in cached)
            {
                if (allowedIds.Contains(it.ID))
                    items.Add(it);
            }

            // Unlike the unfiltered fill, the bound items here are the cached instances
            // themselves, shared with every other combo filled this way.
            cmb.DataSource = items;
            cmb.DisplayMember = "Naziv";
            cmb.ValueMember = "ID";
        }



        #region Pomocne funkcije

        /// <summary>
        /// Dohvata ili kreira keš listu
        /// </summary>
        private static List<EpH_CustomPodatak> GetList(Type enumType, bool includeNone)
        {
            // The check-and-add runs under the lock, so concurrent first fills for the same enum
            // type build its list once.
            lock (_cacheLock)
            {
                if (!_cache.ContainsKey(enumType))
                {
                    _cache.Add(enumType, BuildList(enumType));
                }
            }

            // Returns a fresh list on every call, so callers may sort or insert into it, though
            // the items are the shared cached objects. With includeNone false, every item whose ID
            // is 0 is skipped, whatever its name.
            List<EpH_CustomPodatak> baseList = _cache[enumType];
            List<EpH_CustomPodatak> filtered = new List<EpH_CustomPodatak>();

            foreach (EpH_CustomPodatak item in baseList)
            {
                if (!includeNone && item.ID == 0)
                    continue;

                filtered.Add(item);
            }

            return filtered;
        }

        /// <summary>
        /// Kreira EpH_CustomPodatak samo jednom po enumu
        /// </summary>
        private static List<EpH_CustomPodatak> BuildList(Type enumType)
        {
            List<EpH_CustomPodatak> result = new List<EpH_CustomPodatak>();

            // Enum.GetValues lists members in order of their value's unsigned magnitude, which
            // becomes the default combo order.
            foreach (object obj in Enum.GetValues(enumType))
            {
                Enum enumVal = (Enum)obj;
                // Convert.ToInt32 throws OverflowException for a value outside the int range, such
                // as a uint member above int.MaxValue, which aborts the whole fill.
                int id = Convert.ToInt32(obj);
                int lexemaId = enumVal.EpH_GetLeksemaId();

                // Sifra keeps the member name. Naziv shows the lexeme text when an id is attached
                // and the name otherwise. FkSt_1 stores the lexeme id, or 0 when there is none.
                result.Add(new EpH_CustomPodatak
                {
                    ID = id,
                    Sifra = enumVal.ToString(),
                    Naziv = (lexemaId != 0) ? enumVal.EpH_GetTextLekseme() : enumVal.ToString(),
                    FkSt_1 = lexemaId
                });
            }

            return result;
        }

        /// <summary>
        /// Kopira EpH_CustomPodatak listu
        /// </summary>
        private static List<EpH_CustomPodatak> CopyList(List<EpH_CustomPodatak> src)
        {
            // Builds a new item per source item, so lists bound to combos never hold the cached
            // item objects.
            List<EpH_CustomPodatak> dst = new List<EpH_CustomPodatak>(src.Count);
            foreach (EpH_CustomPodatak it in src)
            {
                dst.Add(new EpH_CustomPodatak
                {
                    ID = it.ID,
                    Sifra = it.Sifra,
                    Naziv = it.Naziv,
                    FkSt_1 = it.FkSt_1,
                    FkSt_2 = it.FkSt_2,
                    DodatniPodatak1 = it.DodatniPodatak1,
                    DodatniPodatak2 = it.DodatniPodatak2,
                    DodatniPodatak3 = it.DodatniPodatak3,
                    DaliDefault = it.DaliDefault
                });
            }
            return dst;
        }

        /// <summary>
        /// Insertuje prazan red
        /// </summary>
        private static void InsertEmpty(List<EpH_CustomPodatak> list)
        {
            // The empty Naziv is what lets EpH_SelectNoneOrEmpty tell this row from an enum member
            // whose value is 0.
            list.Insert(0, new EpH_CustomPodatak
            {
                ID = 0,
                Sifra = "",
                Naziv = ""
            });

        }

        /// <summary>
        /// Sortira po nazivu
        /// </summary>
        private static void SortByNaziv(List<EpH_CustomPodatak> list)
        {
            list.Sort(delegate(EpH_CustomPodatak a, EpH_CustomPodatak b)
            {
                // Compares with the current culture, so the order follows the user's language
                // settings; a null Naziv sorts before any text.
                return string.Compare(a.Naziv, b.Naziv, StringComparison.CurrentCulture);
            });
        }

        #endregion
        #endregion
    }
    #region BRZI EPH BACKUP I RESTORE Pristupa wrapper za DataGridView DataSource




    /// <summary>
    /// Class koristi brzi backup i restore DataGridView DataSource koristeći reflexion.
    /// Ne menja metode, ne menja tok koda i ne zahteva Dispose.
    /// </summary>
    public static class EpH_DataSourceBackupManager
    {
        // reference na backup
        private static object _originalDataSource;
        /// <summary>
        /// Both fields are static, so there is a single backup slot for the whole application.
        /// Backing up a second grid overwrites the first, and Restore applies the stored copy to
        /// whatever grid it is given.
        /// </summary>
        private static object _copiedDataSource;

        /// <summary>
        /// Brzo i efikasno pravi deep copy DataSource-a i čuva originalni + kopiju.
        /// </summary>
        public static void EpH_Backup(DataGridView grid)
        {
            // Both slots are cleared first. If grid is null, the exception is swallowed and both
            // stay null, so a later Restore sets the DataSource to null.
            _originalDataSource = null;
            _copiedDataSource = null;

            try
            {
                _originalDataSource = grid.DataSource;
                // For data sources the copy routine cannot handle, _copiedDataSource is the same
                // object as the grid's current source, so later edits to it still show after
                // Restore.
                _copiedDataSource = EpH_CreateDeepCopy(_originalDataSource);
            }
            catch
            {
                // fail-safe
            }
        }

        /// <summary>
        /// Brzo restorira backup i resets DataSource bez Dispose-a.
        /// </summary>
        public static void EpH_Restore(DataGridView grid)
        {
            try
            {
                // The grid receives the copy made at backup time, not the object it had then. With
                // no backup stored, this assigns null. Exceptions from the assignment are
                // swallowed.
                grid.DataSource = _copiedDataSource;
            }
            catch
            {
                // fail-safe
            }

            // Uništi backup reference
            _originalDataSource = null;
            // The slot is emptied after each restore, so a second Restore without a new Backup
            // sets the DataSource to null.
            _copiedDataSource = null;
        }

        /// <summary>
        /// Radi samo backup i vraća deep copy (bez restore), bez Dispose-a.
        /// </summary>
        public static object EpH_GetDeepCopyOfDataSource(DataGridView grid)
        {
            try
            {
                // Uses the same copy routine but leaves the static backup slot untouched. A null
                // grid or any failure returns null.
                return EpH_CreateDeepCopy(grid.DataSource);
            }
            catch
            {
                return null;
            }
        }

        //
        // ================= ADVANCED INTERNAL DEEP COPY =================
        //

        private static object EpH_CreateDeepCopy(object dataSource)
        {
            if (dataSource == null)
                return null;

            // The type tests run in a fixed order. BindingSource and DataView also implement
            // IList, so they must be matched before the list case or they would fall through to
            // item cloning.
            try
            {
                // 1) BindingSource
                BindingSource bs = dataSource as BindingSource;
                if (bs != null)
                {
                    // The inner source is copied recursively and wrapped in a new BindingSource
                    // with the same Filter and Sort. Position and event handlers of the original
                    // are not carried over.
                    object inner = EpH_CreateDeepCopy(bs.DataSource);
                    return new BindingSource { DataSource = inner, Filter = bs.Filter, Sort = bs.Sort };
                }

                // 2) DataSet
                DataSet ds = dataSource as DataSet;
                if (ds != null)
                {
                    return ds.Copy();
                }

                // 3) DataView
                DataView dv = dataSource as DataView;
                if (dv != null)
                {
                    // Only the view's table is copied. The new view reapplies RowFilter, Sort and
                    // RowStateFilter, so it shows the same rows of the copied table.
                    return new DataView(dv.Table.Copy(), dv.RowFilter, dv.Sort, dv.RowStateFilter);
                }

                // 4) DataTable
                DataTable dt = dataSource as DataTable;
                if (dt != null)
                {
                    return dt.Copy();
                }

                // 5) Lista objekata
                IList list = dataSource as IList;
                if (list != null)
                {
                    // The element type is taken from the first element only. A list of ICloneable
                    // items becomes a BindingList<T> of clones, whatever the original list type
                    // was.
                    Type itemType = GetListItemType(list);
                    if (itemType != null && typeof(ICloneable).IsAssignableFrom(itemType))
                    {
                        // CloneList is found by its name string with static and non-public flags.
                        // Renaming it or changing its visibility makes GetMethod return null, the
                        // call then throws, and the catch returns the original list uncopied.
                        MethodInfo clone =
                            typeof(EpH_DataSourceBackupManager)
                            .GetMethod("CloneList", BindingFlags.Static | BindingFlags.NonPublic)
                            .MakeGenericMethod(itemType);

                        // Invoke wraps exceptions from CloneList, such as an InvalidCastException
                        // when a later element is not of the first element's type. The catch then
                        // returns the original list.
                        return clone.Invoke(null, new object[] { list });
                    }
                }
            }
            catch
            {
                // fail-safe
            }

            // Reached for an unrecognised source, a list of non-cloneable items, an empty list, or
            // after an exception: the original object is returned, not a copy.
            return dataSource;
        }

        private static Type GetListItemType(IList list)
        {
            // Returns on the first iteration. A null first element makes o.GetType() throw, which
            // the caller's catch turns into returning the list uncopied.
            foreach (object o in list)
                return o.GetType();

            return null;
        }

        private static BindingList<T> CloneList<T>(IList list) where T : ICloneable
        {
            BindingList<T> clone = new BindingList<T>();

            // The foreach casts every element to T, so all elements must be of the first element's
            // type. Each clone comes from the item's own Clone, so its depth depends on that
            // implementation.
            foreach (T item in list)
            {
                clone.Add((T)item.Clone());
            }

            return clone;
        }
    }
    #endregion
    #region BRZI EPH POSEBNE KLASE
    /// <summary>
    /// Helper za proveru akcija u Seop formama.
    /// </summary>
    public static class EpH_SeopActionHelper
    {
        /// <summary>
        /// Proverava da li je status dokumenta dozvoljen za datu akciju.
        /// Vraca true ako je dozvoljen, false ako nije (i daje poruku).
        /// </summary>
        public static bool EpH_ProveriDozvoljeneStatuse(string action, string documentStatus, IList<EpH_SeopStatus> allowedStatuses, out string message)
        {
            // Results: an empty status fails with message 8576. No allowed statuses fails with
            // 8573, so nothing is allowed. A status that does not parse passes with a null
            // message. A parsed status outside the list fails with 8578.
            message = null;

            if (string.IsNullOrEmpty(documentStatus))
            {
                message = Class1.EpH_GetTekstPoruke(8576);
                return false;
            }
            if (allowedStatuses == null || allowedStatuses.Count == 0)
            {
                message = Class1.EpH_GetTekstPoruke(8573);
                return false;
            }

            EpH_SeopStatus parsed;
            try
            {
                // Parsing ignores case and also accepts numeric strings, so "5" parses even when
                // no member has value 5. It then fails the Contains check, and GetDescription
                // reports it as "5".
                parsed = (EpH_SeopStatus)Enum.Parse(typeof(EpH_SeopStatus), documentStatus, true);
            }
            catch
            {
                return true;
            }

            if (!allowedStatuses.Contains(parsed))
            {
                string s_descr = GetDescription(parsed);
                // In the text of message 8578, '#' is replaced with the action and then '%' with
                // the status description, through EpExtendedMethodes.EpH_ToStringReplaceChar. A
                // null action throws here because of action.ToString().
                message = EpExtendedMethodes.EpH_ToStringReplaceChar(EpExtendedMethodes.EpH_ToStringReplaceChar(Class1.EpH_GetTekstPoruke(8578), "#", action.ToString()), "%", s_descr.ToString()); 
                return false;
            }

            return true;
        }

        /// <summary>
        /// Proverava da li je status dokumenta zabranjen za datu akciju.
        /// Vraca true ako je dozvoljen, false ako je zabranjen (i daje poruku).
        /// </summary>
        public static bool EpH_ProveriNedozvoljeneStatuse(string action, string documentStatus, IList<EpH_SeopStatus> forbiddenStatuses, out string message)
        {
            message = null;

            if (string.IsNullOrEmpty(documentStatus))
            {
                message = Class1.EpH_GetTekstPoruke(8576);

                return false;
            }
            // Unlike the allowed check, a null or empty list passes without a message, because
            // nothing is forbidden.
            if (forbiddenStatuses == null || forbiddenStatuses.Count == 0)
            {
                return true;
            }

            EpH_SeopStatus parsed;
            try
            {
                parsed = (EpH_SeopStatus)Enum.Parse(typeof(EpH_SeopStatus), documentStatus, true);
            }
            catch
            {
                // As in the allowed check, a status text that is not an EpH_SeopStatus name or
                // number passes.
                return true;
            }
            if (forbiddenStatuses.Contains(parsed))
            {
                string s_descr = GetDescription(parsed);
                message = EpExtendedMethodes.EpH_ToStringReplaceChar(EpExtendedMethodes.EpH_ToStringReplaceChar(Class1.EpH_GetTekstPoruke(8578), "#", action.ToString()), "%", s_descr.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Vraća opis (Description atribut) za dati enum, ili ime ako atribut ne postoji.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            if (value == null)
                return string.Empty;

            Type type = value.GetType();
            // Values that are not a single declared member, such as flag combinations or
            // out-of-range numbers, return ToString(). That gives a number or a comma-separated
            // list of names.
            if (!Enum.IsDefined(type, value))
                return value.ToString();

            string name = Enum.GetName(type, value);
            if (string.IsNullOrEmpty(name))
                return value.ToString();

            try
            {
                FieldInfo fi = type.GetField(name);
                if (fi == null)
                    return name;

                // The first DescriptionAttribute wins. Members without one fall back to their
                // name, and any reflection failure falls back to ToString().
                object[] attrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;

                return name;
            }
            catch
            {
                return value.ToString();
            }
        }
    }
    #endregion
}
