/// <summary>
/// Answer record for one quiz, filled by QuizGroup from XML; status holds 1 correct, 2 incorrect,
/// otherwise 0.
/// </summary>
public class QuizData {
	public string id {
		get;
		set;
	}

	public string id_resposta {
		get;
		set;
	}

	public int status {
		get;
		set;
	}

	public string respondida_em {
		get;
		set;
	}

	public int versao_pergunta {
		get;
		set;
	}

	public int versao_resposta {
		get;
		set;
	}
}
