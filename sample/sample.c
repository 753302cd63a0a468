/* Symbol file of the sample project (sample/sample.elf), built with:
 *   gcc -m32 -gdwarf-2 -O0 -fno-pic -fdebug-prefix-map=$PWD=. -c sample.c -o sample.o && ld -m elf_i386 -e 0 -o sample.elf sample.o
 */
struct motor
{
    unsigned short speed;
    short torque;
    float current;
    unsigned char flags;
    unsigned int errors : 5;
    unsigned int mode : 3;
};

enum state { STOPPED, RUNNING, FAULT = 7 };

unsigned short sw_version = 0x0102;
unsigned int sw_repo = 0xdeadbeef;
char sw_id[8] = "SAMPLE1";
signed char offset = -3;
long counter = 123456;
double gain = 2.5;
int table[4] = { 10, -20, 30, -40 };
struct motor motors[2] = { { 1500, -12, 1.25f, 3, 4, 2 }, { 3000, 24, 2.5f, 1, 0, 5 } };
enum state state = RUNNING;
struct motor *active_motor = &motors[1];
unsigned char rx_buffer[16];
