/*
 * Static helpers that turn text into file-name-safe strings, shuffle arrays, and sort two parallel
 * lists together so each key stays paired with its value. Sorting goes through a recursive
 * quicksort that swaps the same indices in both lists and compares elements through IComparable.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;
using System.Collections.Generic;

public static class ComponentUtils
{
	/// <summary>
	/// Lowercases, title-cases in the current culture, removes spaces, strips accents and then
	/// drops characters that are invalid in file names. For example, "olá mundo" becomes
	/// "OlaMundo".
	/// </summary>
	public static string FormatString(string textToFormat){
		
		string formattedFileName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(textToFormat.ToLower());
		formattedFileName = formattedFileName.Replace(" ", string.Empty);
		
		formattedFileName = ComponentUtils.RemoveAccents(formattedFileName);
		
		foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
		{
			formattedFileName = formattedFileName.Replace(invalidFileNameChar.ToString(), string.Empty);
		}
		
		return formattedFileName;
	}
	
	public static string RemoveAccents(string text)
    {
        StringBuilder sbReturn = new StringBuilder();
        // FormD splits an accented letter into its base letter plus a non-spacing mark, and the
        // loop drops the mark.
        var arrayText = text.Normalize(NormalizationForm.FormD).ToCharArray();
        foreach (char letter in arrayText)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(letter) != UnicodeCategory.NonSpacingMark)
                sbReturn.Append(letter);
        }
        return sbReturn.ToString();
    }
	
	public static void SortKeyValueLists<T, G>(List<T> keys, List<G> values)
	{
		SortKeyValueLists<T, G>(keys, values, false, false);
	}
	
	public static void SortKeyValueLists<T, G>(List<T> keys, List<G> values, bool sortByValue, bool desc){
		if ( keys.Count != values.Count) throw new ArgumentException("Lists do not represent Key/Value pairs");
		// With sortByValue, the values become the sort keys and the keys follow them.
		if(!sortByValue)
			quickSort<T,G>(keys,values, keys.Count, 0, keys.Count-1, desc);
		else
			quickSort<G,T>(values,keys, values.Count, 0, values.Count-1, desc);
	}
	
	/// <summary>
	///     Shuffles an array.
	/// </summary>
	/// <param name="array"> The array.</param>
	public static void ShuffleArray<T>(ref T[] array){
	 
		var rnd = new Random();
	 	// Fisher–Yates shuffle: each pass swaps the last unshuffled slot with a random index below
	 	// i. Arrays of length 0 or 1 stay unchanged.
	 	for(var i = array.Length; i > 1; i--)
	    {
	 	  var pos = rnd.Next(i);
	 	  var x = array[i - 1];
	 	  array[i - 1] = array[pos];
	 	  array[pos] = x;}
	 	}
	 	
	 	
	static void quickSort<T, G>(List<T> list1, List<G> list2, int n, int a, int b, bool desc){
      int i=a, j=b;
      int sign = -1;
      // The first element of the range is the pivot. It always sits at the index that isn't
      // moving, because each swap moves it and flips which pointer advances. Where i and j meet is
      // therefore its final place.
      if(i<j){
         while(i!=j){
            if(Compare(!desc? list1[i]:list1[j], !desc? list1[j]:list1[i])>0){
               T temp = list1[i];
               list1[i] = list1[j];
               list1[j]= temp;
               
               G temp2 = list2[i];
               list2[i] = list2[j];
               list2[j] = temp2;
            	sign*=-1;
            }
            if(sign>0)
            	i++;
            else
            	j--;
         }
         quickSort(list1, list2, i, a, i-1, desc);
         quickSort(list1, list2, n-i-1, i+1, b, desc);
      }
   }
	
	/// <summary>
	/// Compare two Objects
	/// </summary>
	/// <param name="a">
	/// A <see cref="IComparable"/>
	/// </param>
	/// <param name="b">
	/// A <see cref="IComparable"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Int32"/>
	/// </returns>
	private static int Compare(object a, object b){
		IComparable ia = a as IComparable;
		IComparable ib = b as IComparable;
		// Null elements also end up here, because `as` on a null reference gives null.
		if(ia == null || ib == null) throw new NotSupportedException();
		return ia.CompareTo(ib);
	}
	 	
}
