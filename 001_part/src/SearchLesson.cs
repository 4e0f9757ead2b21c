/*
 * Finds lessons in AppController.NotebookXml whose keywords attribute contains every search word.
 * Each matching Lesson element under /Notebook/Chapter yields one result holding its title,
 * description and unit. The result also gets a location built from the current package prefix and
 * the parent Chapter's attributes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class SearchLesson {
	public string m_Title;
	public string m_Description;
	public string m_Unit;
	public string m_ParentNotebookPrefix;
	public string m_Location;

	public SearchLesson(){}

	public static SearchLesson[] SearchInCurrentNotebook(string[] searchWords){
		List<SearchLesson> result = new List<SearchLesson>();
		
		if(searchWords.Length <= 0)
		{
			UnifyDebugger.Log("Searching empty keywords");
			return result.ToArray();
		}
		
		XmlDocument xmlDoc = AppController.NotebookXml;
		if(xmlDoc == null)
		{
			UnifyDebugger.LogError("AppController.NotebookXml document is null!");
			return result.ToArray();
		}
		
		XmlNodeList lessons = xmlDoc.SelectNodes("/Notebook/Chapter/Lesson");
		foreach(XmlNode l in lessons)
		{
			bool containsAll = true;
			string lessonKeyword = l.Attributes["keywords"].Value;
			string lessonTitle = l.Attributes["title"].Value;
			string lessonDesc = l.Attributes["description"].Value;
			foreach(string w in searchWords)
			{
				// A plain case-sensitive substring test, so "cat" also matches a keyword string
				// containing "category".
				if(!lessonKeyword.Contains(w))
				{
					containsAll = false;
					break;
				}
			}
            if (!containsAll) continue;
            
            var searchLesson = new SearchLesson
            {
	            m_Title = lessonTitle,
	            m_Description = lessonDesc,
	            m_ParentNotebookPrefix = AppController.CurrentPackage.data.prefix
            };
			searchLesson.m_Unit = l.Attributes["unit"].Value;
			// For prefix "pkg", subject "math", front "1", id "3" and unit "2", the location
			// becomes "pkg/math/1/3/2/1".
			searchLesson.m_Location =  AppController.CurrentPackage.data.prefix + "/"
                + l.ParentNode.Attributes["subject"].Value + "/"
                + l.ParentNode.Attributes["front"].Value + "/"
                + l.ParentNode.Attributes["id"].Value + "/"
                + l.Attributes["unit"].Value + "/1";
			result.Add(searchLesson);
		}
		
		return result.ToArray();
	}
}
