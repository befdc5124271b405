/*
 * Keeps a list of color entries, each keyed by an integer id, with lookups that fall back to
 * defaults instead of throwing. Every EpH_ColorItem constructor first runs the parameterless one,
 * so any field it does not set keeps its default of id 0, Transparent, empty text and false.
 * Constructors that take a hex string parse it with ColorTranslator.FromHtml. If parsing fails,
 * the color stays Transparent. The two lookups run First() inside an empty catch, so a missing id
 * gives a default result rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Lista boja.
    /// </summary>
    [Serializable()]
    public class EpH_ColorItemList : List<EpH_ColorItem>
    {
        public EpH_ColorItemList() : base ()
        {
        }

        /// <summary>
        /// Pronalazi boju za dati id, ili Transparent ukoliko nije definisana 
        /// </summary>
        /// <param name="id">ItemColorId konkretnog EpH_ColorItem-a</param>
        /// <returns>color</returns>
        public Color EpH_GetItemColor(int id)
        {
            // Transparent is what the caller gets when no entry has this id, because First()
            // throws on an empty match and the catch discards that.
            Color result = Color.Transparent;
            try {
                // If several entries share the id, the first one in list order wins.
                result = (from p in this where p.ItemColorId == id select p.ItemColor).First();
            } catch { }
            
            return result;
        }

        /// <summary>
        /// Pronalazi i daje instancu na traženi napunjen EpH_ColorItem
        /// </summary>
        /// <param name="id">ItemColorId konkretnog EpH_ColorItem-a</param>
        /// <returns></returns>
        public EpH_ColorItem EpH_GetItem(int id)
        {
            // On a miss the caller gets this new instance with id 0 and Transparent color, which
            // is not part of the list, so changing it does not affect the list.
            EpH_ColorItem result = new EpH_ColorItem();
            try
            {
                result = (from p in this where p.ItemColorId == id select p).First();
            }
            catch { }
            return result;
        }
    }


    /// <summary>
    /// Pojedinačni element sa tačno postavljenom bojom
    /// </summary>
    [Serializable()]
    public class EpH_ColorItem
    {
        public int ItemColorId { get; set; }
        public Color ItemColor { get; set; }
        public string ItemColorText { get; set; }
        public Boolean ItemColorTextAsToolTip { get; set; }
        
        /// <summary>
        /// These are the defaults that every other constructor starts from through this().
        /// </summary>
        public EpH_ColorItem() : base()
        {
            ItemColorId = 0;
            ItemColor = Color.Transparent;
            ItemColorText = "";
            ItemColorTextAsToolTip = false;
        }

        public EpH_ColorItem(int id, string hexColor) : this()
        {
            ItemColorId = id;
            // If hexColor cannot be parsed, the exception is swallowed and ItemColor stays
            // Transparent. For example, "#FF0000" gives red.
            try { ItemColor = System.Drawing.ColorTranslator.FromHtml(hexColor); } catch { }            
        }

        public EpH_ColorItem(int id, Color itemColor) : this()
        {
            ItemColorId = id;
            try { ItemColor = itemColor; } catch { }
        }

        public EpH_ColorItem(int id, string hexColor, string text) : this()
        {
            ItemColorId = id;
            try { ItemColor = System.Drawing.ColorTranslator.FromHtml(hexColor); } catch { }
            ItemColorText = text;
        }

        public EpH_ColorItem(int id, Color itemColor, string text) : this()
        {
            ItemColorId = id;
            try { ItemColor = itemColor; } catch { }
            ItemColorText = text;
        }
        
        public EpH_ColorItem(int id, string hexColor, string text, Boolean itemColorTextAsToolTip) : this()
        {
            ItemColorId = id;
            try { ItemColor = System.Drawing.ColorTranslator.FromHtml(hexColor); } catch { }
            ItemColorText = text;
            ItemColorTextAsToolTip = itemColorTextAsToolTip;
        }

        public EpH_ColorItem(int id, Color itemColor, string text, Boolean itemColorTextAsToolTip) : this()
        {
            ItemColorId = id;
            try { ItemColor = itemColor; } catch { }
            ItemColorText = text;
            ItemColorTextAsToolTip = itemColorTextAsToolTip;
        }
    }
}
