using UnityEngine;

[System.Serializable]
public class QuestionAnswer{
	public string correctAnswer;
	
	public QuestionAnswer (){
	
	}	
	
	/// <summary>
	/// Both sides are lowercased and stripped of accents before comparing, so "Água" matches
	/// "agua"; a null userAnswer or correctAnswer throws.
	/// </summary>
	public bool CheckAnswer( string userAnswer, WrittenQuestionComponent.AnswerType type ){
		if ( type == WrittenQuestionComponent.AnswerType.CONTAINS ) { //caso seja para checar CONTAINS
			return ComponentUtils.RemoveAccents( userAnswer.ToLower() ).Contains( ComponentUtils.RemoveAccents( correctAnswer.ToLower() ) ); //checa se a strings contém a resposta que foi passada
		} else {//se for para checar completement
			return string.Equals( ComponentUtils.RemoveAccents( userAnswer.ToLower() ) , ComponentUtils.RemoveAccents( correctAnswer.ToLower() ) ); //verifica se as strings são iguais
		}
	}
	
}
