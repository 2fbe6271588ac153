using System;
using System.Collections.Generic;

namespace ContManager
{
    class ExpressionCalc
    {
        public static int Calc(string s)
        {
            s = "(" + s + ")";  // заключим выражение в круглые скобки для проведения корректной обработки внутрисимвольных операций
            Stack<int> Operands = new Stack<int>();  // создадим стек операндов
            Stack<char> Functions = new Stack<char>(); // создадим стек знаков операций
            int pos = 0;

            object tok;
            object prevtok;

            prevtok = 'Ы'; // создадим предидущий токен

            // будем читать выражение слева на право
            do
            {
                tok = getToken(s, ref pos); // считываем очередной токен
                if ((tok is char) && (prevtok is char) && ((char)prevtok == '(') && (((char)tok == '+') || ((char)tok == '-')))
                    Operands.Push(0);   // если перед '+' или '-' стоит '(' то подставляем 0 в стек операндов
                if (tok is int) // если токен - число
                {
                    Operands.Push((int)tok);  // кладем его в стек операндов
                }
                else if (tok is char)          // если токен - оператор
                {
                    if ((char)tok == ')')  // если токен - ")"
                    {
                        // до тех пор, пока на вершине стека операторов не "(", исполняем операторы из стека
                        while (Functions.Count > 0 && Functions.Peek() != '(') popFunction(Operands, Functions);
                        Functions.Pop();  // выкинем из стека "("
                    }
                    else   // для операторов, отличных от ")"   
                    {
                        // до тех пор, пока приоритет у операторов в стеке больше или равен приоритету от токена, исполняем операторы из стека
                        while (canPop((char)tok, Functions)) popFunction(Operands, Functions);
                        Functions.Push((char)tok); // сохраним в стеке токен
                    }
                }
                prevtok = tok; // перейдем к следующему token
            } while (tok != null);  // до тех пор, пока считываем лексемы

            if ((Operands.Count > 1) || (Functions.Count > 0))
                throw new Exception("Ошибка в разборе выражения");  // если выражение до конца корректно разобрано и остались непроведенные операторы, то - ошибка

            return Operands.Pop();  // в качестве результата - вершина стека 
        }

        static void popFunction(Stack<int> Operands, Stack<char> Functions)
        {
            int a, b, c; // операнды, дополнительная и результат
            char f; // операторы

            a = Operands.Pop(); // извлечем из стека цело
            b = Operands.Pop(); // извлечем из стека цело

            f = Functions.Pop(); // извлечем из стека функцию
            switch (f)
            {
                case '+': // функция +
                    c = b + a; Operands.Push(c);
                    break;
                case '-': // функция -
                    c = b - a; Operands.Push(c);
                    break;
                case '*': // функция *
                    c = b * a; Operands.Push(c);
                    break;
                case '/': // функция /
                    c = b / a; Operands.Push(c);
                    break;
                case '%': // функция %
                    c = b % a; Operands.Push(c);
                    break;
                case '&': // функция &
                    c = b & a; Operands.Push(c);
                    break;
                case '^': // функция ^
                    c = b ^ a; Operands.Push(c);
                    break;
                case '|': // функция |
                    c = b | a; Operands.Push(c);
                    break;
                case '\'':
                    break;
                case '(':
                    break;
                case ')':
                    break;
                case ',':
                    break;
                case '.':
                    break;
            }
        }

        static bool canPop(char op1, Stack<char> Functions)   // для проверки приоритетов
        {
            if (Functions.Count == 0) return false;

            int p1 = getPriority(op1);  // получим приоритет для входного знака операции
            int p2 = getPriority(Functions.Peek()); // получим приоритет для знака операции в вершине стека
            return (p1 >= 0 && p2 >= 0 && p1 >= p2); // проверим приоритеты на != -1 и >= при этом в стеке
        }

        static int getPriority(char op)
        {
            switch (op)
            {
                case '(': return -1;
                case '+':
                case '-': return 2;
                case '*':
                case '/':
                case '%':
                case '&':
                case '^':
                case '|':
                    return 1;
                default:
                    throw new Exception("недопустимая операция");
            }
        }

        static object getToken(string s, ref int pos)
        {
            readWhiteSpace(s, ref pos);   // Пропускаем все пробелы, если таковые имеются

            if (pos == s.Length) return null; // возвращаем null, если мы достигли конца строки

            if (char.IsDigit(s[pos]))   // если символ есть числом, то:
                return Convert.ToInt32(readInt(s, ref pos)); // считаем и вернем число
            else
                return readFunction(s, ref pos); // считаем и вернем функцию
        }

        static char readFunction(string s, ref int pos)
        {
            return s[pos++];
        }

        static string readInt(string s, ref int pos)
        {
            string res = ""; // по умолчанию - пустая строка
            // цикл выполняется пока на очередной позиции в строке - число
            while ((pos < s.Length) && char.IsDigit(s[pos]))
                res = res + s[pos++]; // считываем очередной символ в результат
            return res;   // возвращаем результат
        }

        static void readWhiteSpace(string s, ref int pos)
        {
            while ((pos < s.Length) && char.IsWhiteSpace(s[pos])) pos++; // пропускаем пробелы
        }
    }
}
