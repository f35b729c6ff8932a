using UnityEngine;

/// <summary>
/// Simulates ten rounds of a doubling strategy, each with a stake of 1, and counts wins and losses.
/// </summary>
public class tester : MonoBehaviour
{
    int valor_total_global = 0; //o valor começa em ZERO
    int perdeu = 0; //controlador de quantidade de vezes que invalidou um modelo do bot
    int ganhou = 0; //controlador de quantidade de vezes que o bot teve sucesso 

    // Use this for initialization
    void Start()
    {
        for (int aa = 0; aa < 10; aa++) //buscador de 10 modelos de vitória progressivos do bot
        {
            int valor_ao_vivo = 1; //valor_ao_vivo, quando se torna ZERO, cria oportunidades para reiniciar o bot
            int nivel_jogo = 0; //cria os níveis do bot
            // With integer arguments the upper bound is excluded, so each round has 1 to 5 steps.
            nivel_jogo = Random.Range(1, 6); //return(1, 5) cria a quantidade de tentativas do bot.
            //Incia as tenações
            for (int i = 0; i < nivel_jogo; i++)
            {
                // Range(1, 101) gives 1 to 100, so each step wins with a 47 percent chance.
                if (Random.Range(1, 101) <= 47)
                {
                    // After n straight wins the value is 2 to the power n, so five wins give 32.
                    valor_ao_vivo = (valor_ao_vivo * 2); //desde que tenha sido validado, multiplica o valor ao vivo por 2

                }
                else //se caso, durante o loop, o bot perde, 
                {
                    valor_ao_vivo = 0; //zera o valor ao vivo e lança a tentativa de reiniciar o bot ZERADO em outra avaliação "valor_total_global += valor_ao_vivo;"
                    break; //entre na mensagem "break" para sair do código, impedindo que o robô continue se ele tiver perdido.
                }
            }

            //fim de todas as tentativas, agora, eu validar se o robô ganhou sim ou não em todos os modelos.
            if (valor_ao_vivo > 0) //se o robô ganhou, ele é juntado todas as chances totais do robô de ganhar dinheiro (desde que tenha sido validado).
            {
                valor_total_global = valor_total_global + valor_ao_vivo; //é validado que aconteceu o sucesso, e eu coleto o resultado de sucesso daqui
                ganhou++; //incrementa o controlador de vitórias
            }
            else //se o robô perdeu, em alguma das "n" rodadas de cada modelo de robo, ele é invalidado
            {
                // A lost round costs only the stake of 1, however many doublings came before the
                // loss.
                valor_total_global = valor_total_global - 1; //o 1 aqui é a perda de cada modelo do jogo que eu acabei de rodar, ele é tirado do valor total
                perdeu++; //incrementa o controlador de perdas
            }
        } //final de todos as avaliações (10, por exemplo)
    }

    // Update is called once per frame
    void Update()
    {

    }
}
